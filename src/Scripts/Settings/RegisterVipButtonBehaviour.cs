/*
 * Re-evaluates a VIP button on Start, after each level load and on every account state change. It
 * subscribes in Start and unsubscribes in OnDestroy. A click sends registered users to the VIP
 * popup and anonymous users to account creation.
 */
using Beetle.Util.Serialization;

using UnityEngine;

public class RegisterVipButtonBehaviour : MonoBehaviour
{
	public RegisterVipButtonBehaviour ()
	{
	}

	private void Start () {
		PerpetuousObjectBehaviour.Instance.Account.onAccountStateUpdated += OnProfileUpdated;
		OnVIPChanged(string.Empty,0,0);
	}

	private void OnLevelWasLoaded () {
		OnVIPChanged(string.Empty, 0, 0);
	}

	private void OnDestroy () {
		PerpetuousObjectBehaviour.Instance.Account.onAccountStateUpdated -= OnProfileUpdated;
	}

	/// <summary>
	/// The arguments are ignored; the call only reruns ProcessVipButton.
	/// </summary>
	public void OnVIPChanged (string progId, int befor, int after) {
		ProcessVipButton();
	}

	private void OnProfileUpdated (AccountBehaviour account, AccountBehaviour.AccountState state) {
		ProcessVipButton();
	}

	private void ProcessVipButton () {

		// Anonymous users give false; otherwise the value is true only for non-VIP accounts.
		var active = PerpetuousObjectBehaviour.Instance.Backend.IsAnonymous() ? false :
			!PerpetuousObjectBehaviour.Instance.Account.IsVIP;
	}

	private void OnClick (object sender) {
		if(!Backend.instance.IsAnonymous()) {
			PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("VipPopup");
		}
		else {
			PerpetuousObjectBehaviour.Instance.MenuController.GoToScreen("MenuCreateAccount");
		}
	}
}
