/*
 * Applies an action to a target object whenever a checkbox changes state: toggling it active,
 * scaling it, or moving it. Awake subscribes OnActivate to the checkbox's onStateChange and
 * records the target's starting scale and position, so Scale and Traslate always work from that
 * snapshot instead of accumulating. OnDestroy unsubscribes the handler again.
 */
using UnityEngine;

public class UIChecboxControlledAction : MonoBehaviour
{
	public enum Action
	{
		None,
		Activate,
		Scale,
		Traslate
	}
	
	public UICheckbox checkbox;
	public GameObject target;
	public Action action;
	public Vector3 value = Vector3.one;
	public bool inverse = false;

	private Vector3 mScale;
    private Vector3 mPosition;
	
	void  Awake ()
	{
		if (checkbox == null) checkbox = GetComponent<UICheckbox>();
		if (checkbox != null) checkbox.onStateChange += OnActivate;
		if (target == null) target = gameObject;
        if (target != null) mScale = target.transform.localScale;
		if (target != null) mPosition = target.transform.localPosition;
	}

	void  OnDestroy ()
	{
		if (checkbox != null && checkbox.onStateChange != null) checkbox.onStateChange -= OnActivate;
	}

	void  OnActivate (bool isActive)
	{
		if (target != null)
		{
			switch (action)
			{
			case Action.Activate:
				// inverse flips the checkbox state before any action uses it.
				Activate( inverse ? !(isActive) : isActive);
				break;
			case Action.Scale:
				Scale( inverse ? !(isActive) : isActive);
				break;
			case Action.Traslate:
				Traslate( inverse ? !(isActive) : isActive);
				break;
			}	
			
			UIPanel panel = NGUITools.FindInParents<UIPanel>(target);
			if (panel != null) panel.Refresh();
		}
	}

	void  Activate (bool isActive)
	{
		target.SetActive(isActive);
	}

	void  Scale (bool isActive)
	{
		// With value (2,1,1) and stored scale (3,4,1), checked gives (6,4,1) and unchecked
		// restores (3,4,1).
		target.transform.localScale = isActive ? Vector3.Scale(mScale, value) : mScale ;
	}

	void  Traslate (bool isActive)
	{
		target.transform.localPosition= isActive ? mPosition + new Vector3(value.x, value.y, value.z) : mPosition;
	}

}
