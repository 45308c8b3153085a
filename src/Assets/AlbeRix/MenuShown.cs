/*
 * Records which menu is shown and how, and whether it comes from Resources by name or from an
 * existing GameObject.
 */
using UnityEngine;

/// <summary>
/// Menu shown information.
/// </summary>
public class MenuShown {
	public MenuShownFrom From {
		get;
		private set;
	}
	
	public string Name {
		get;
		private set;
	}
	
	public MenuShownAs As {
		get;
		private set;
	}

	public GameObject GameObject {
		get;
		set;
	}

	public MenuShown(string name, MenuShownAs shownAs) {
		Name = name;
		As = shownAs;
		From = MenuShownFrom.Resources;
	}

	/// <summary>
	/// Chains to the name constructor, then overrides From.
	/// </summary>
	public MenuShown(GameObject gameObject, MenuShownAs shownAs) : this(gameObject.name, shownAs) {
		GameObject = gameObject;
		From = MenuShownFrom.GameObject;
	}
}
