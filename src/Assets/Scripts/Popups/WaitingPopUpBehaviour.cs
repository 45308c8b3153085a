using System;
using UnityEngine;

/// <summary>
/// The "please wait" popup of the scene, shown over the menus while a request is on its way. Shown
/// with an onCancel, its "Cancel Button" child (NGUI OnClick → Cancel) lets the player give up.
/// </summary>
public class WaitingPopUpBehaviour : MonoBehaviour
{
	private const float FADE_SECONDS = 0.3f;

	public static WaitingPopUpBehaviour instance { get; private set; }

	private Action onCancel;
	private GameObject cancelButton;

	void Awake()
	{
		instance = this;
		Transform button = transform.FindChild("Cancel Button");
		cancelButton = null != button ? button.gameObject : null;
	}

	public void Show(Action onCancel = null)
	{
		CancelInvoke("DoHide");
		this.onCancel = onCancel;
		if (null != cancelButton) cancelButton.SetActive(null != onCancel);
		PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup(gameObject);
	}

	/// <summary>
	/// Hides the popup, after a short fade or at once.
	/// </summary>
	public void Hide(bool fade = true)
	{
		onCancel = null;
		if (fade) Invoke("DoHide", FADE_SECONDS);
		else DoHide();
	}

	public void Cancel()
	{
		Action cancelled = onCancel;
		Hide(false);
		if (null != cancelled) cancelled();
	}

	private void DoHide()
	{
		PerpetuousObjectBehaviour.Instance.MenuController.Hide(gameObject, MenuShownAs.Popup);
	}
}
