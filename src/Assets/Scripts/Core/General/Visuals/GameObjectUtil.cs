using UnityEngine;

public class GameObjectUtil
{
	/// <summary>
	/// Recursive branch path, from the root down to the given object
	/// </summary>
	public static string GetBrachPath ( GameObject gameObject ) {
		// Recursive method
		if ( gameObject == null ) {
			return string.Empty;
		}		
		
		if ( gameObject.transform.parent == null ) {
			return gameObject.name;
		} else {
			// Each level prepends its parent's path, e.g. root "World" with child "Player" gives
			// "World/Player".
			return string.Format( "{0}/{1}", GetBrachPath( gameObject.transform.parent.gameObject ), gameObject.name );
		}
	}
	
	public static T GetComponentInFirstAncestor<T> ( Transform transform ) where T : Component {
		if ( transform == null ) {
			// No ancestor
			return null;
		}
		
		// The given transform itself is checked before its ancestors.
		T component = transform.GetComponent<T>();
		if ( component != null ) {
			return component;
		}
		
		return GetComponentInFirstAncestor<T>( transform.parent );
	}

	public static Transform FindChildRecursively ( Transform parent, string name ) {
		// Find child recursively depth-first
		Transform child = null;

		if ( parent != null ) {
			// Search childs
			child = parent.Find( name );

			// Direct children win over any deeper match; deeper levels go depth-first in child
			// order.
			if ( child == null ) {
				// Search descendants
				for ( int childIndex = 0; childIndex < parent.childCount; childIndex++ ) {
					child = FindChildRecursively( parent.GetChild( childIndex ), name );

					if ( child != null ) {
						break;
					}
				}
			}
		}

		return child;
	}
}
