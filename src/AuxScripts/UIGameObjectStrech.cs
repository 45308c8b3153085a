/*
 * Sizes and positions this object to cover the combined bounds of attachedGameObject and its
 * active descendants, plus a border. LateUpdate runs Reposition every frame when repositionAuto is
 * set, or once when repositionNow is set. Reposition gathers bounds in the attached object's local
 * space through the recursive GetGameObjectBoundsRelative, and only when they differ from the last
 * stored bounds does it move and scale this object and raise onReposition.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIGameObjectStrech : MonoBehaviour
{
	/// <summary>
	/// Indexes into a Vector4 of bounds: x is top, y bottom, z right, w left.
	/// </summary>
	private const int TOP = 0;
	private const int BOTTOM = 1;
	private const int RIGHT = 2;
	private const int LEFT = 3;


	public GameObject attachedGameObject;
	public RectOffset border;
	public bool repositionNow;
	public bool repositionAuto;
	public OnReposition onReposition;
	private float constZ;
	private float constLocalZ;

	public delegate void OnReposition ();

	private Vector4 currentBounds;

	// Use this for initialization
	void  Awake ()
	{
		constZ = transform.position.z;
		constLocalZ = transform.localPosition.z;
		currentBounds = Vector4.zero;
		// Starting from the extremes means an inactive attached object leaves the bounds equal to
		// these, so nothing moves.
		InitBounds(ref currentBounds);
	}

	void Start ()
	{

	}

	public void  Reposition ()
	{
		bool changed = false;



		if (attachedGameObject != null)
		{
			Vector4 gameObjectBounds = Vector4.zero;
			InitBounds(ref gameObjectBounds);
			Transform reference = attachedGameObject.transform;
			GetGameObjectBoundsRelative(ref reference, attachedGameObject, ref gameObjectBounds);
			
			if (currentBounds != gameObjectBounds)
			{
				currentBounds = gameObjectBounds;

				// Centre of the bounds, e.g. LEFT -50 and RIGHT 150 give x = 50.
				float x = (currentBounds[RIGHT] + currentBounds[LEFT])/2f;
				float y = (currentBounds[TOP] + currentBounds[BOTTOM])/2f;


				
				// Position
				Vector3 position = reference.TransformPoint(x, y, constZ);
				transform.position = position;

				// Scale
				Vector3 size = new Vector3((currentBounds[RIGHT] - currentBounds[LEFT])+border.left+border.right, (currentBounds[TOP] - currentBounds[BOTTOM])+border.top/2+border.bottom, 0f);

				transform.localScale = new Vector3(Mathf.Max(0.01f, size.x), Mathf.Max(0.01f, size.y), 1f);
				// Shifts the centre by half the border difference; RectOffset fields are ints, so
				// each half truncates, e.g. a left border of 5 contributes 2.
				transform.localPosition = new Vector3(transform.localPosition.x-border.left/2+border.right/2, transform.localPosition.y+border.top/2-border.bottom/2, constZ);

				// Event
				if (onReposition != null)
				{
					onReposition();
				}
			}
		}
	}

	/// <summary>
	/// Grows bounds by the target's box, taken as its position and localScale mapped into reference
	/// space, then recurses into every child; an inactive object ends the walk for its whole
	/// subtree.
	/// </summary>
	private void GetGameObjectBoundsRelative(ref Transform reference, GameObject target, ref Vector4 bounds)
	{
		if(!target.activeSelf)
			return;



		// Uses the reference's own z so the point is measured on the reference plane.
		Vector3 targetPosition = reference.InverseTransformPoint(target.transform.position.x, target.transform.position.y, reference.position.z);
		Vector3 worldSize = target.transform.TransformDirection(target.transform.localScale);
		Vector3 targetSize = reference.InverseTransformDirection(worldSize);

		bounds[LEFT] = Mathf.Min (bounds[LEFT],targetPosition.x - (targetSize.x/2f));
		bounds[RIGHT]  = Mathf.Max (bounds[RIGHT], targetPosition.x + (targetSize.x/2f));
		bounds[TOP] = Mathf.Max (bounds[TOP], targetPosition.y + (targetSize.y/2f));
		bounds[BOTTOM]  = Mathf.Min (bounds[BOTTOM], targetPosition.y - (targetSize.y/2f));

		for(int i=0; i<target.transform.childCount; i++)
		{
			GetGameObjectBoundsRelative(ref reference, target.transform.GetChild(i).gameObject,ref bounds);
		}


	}

	private void InitBounds(ref Vector4 bounds)
	{
		// Inverted extremes, so the first Min or Max replaces each side.
		bounds[TOP] = float.MinValue;
		bounds[BOTTOM] = float.MaxValue;
		bounds[LEFT] = float.MaxValue;
		bounds[RIGHT]  = float.MinValue;
	}

	void LateUpdate ()
	{
		if (repositionAuto || repositionNow)
		{
			repositionNow = false;
			Reposition();
		}	
	}
}
