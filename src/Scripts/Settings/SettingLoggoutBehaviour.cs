/*
 * Handles the settings logout button with two kinds of confirmation. Anonymous users get a warning
 * where Cancel logs out and Accept goes to account creation. Registered users get a message popup
 * built from a key-value config, where only Accept logs out. Logging out ends the account session,
 * then returns to the prelogin screen.
 */
using UnityEngine;

using System.Collections.Generic;

using Beetle.MenuController;
using Beetle.Network;
using Beetle.Network.Request;
using Beetle.Notifications;
using Beetle.UnityAnalytics;
using Beetle.Util.Serialization;
using Beetle.Util.Localization;

using BWF;

public class SettingLoggoutBehaviour : MonoBehaviour {

	// Use this for initialization
	void Awake()
	{
		EnableLoggoutButton();
	}

	void OnClick()
	{
		// Check user anonymous
		if(Backend.instance.IsAnonymous()) {
			MessagePopupPredefined.ShowWarningLogout(delegate(MessagePopupActions action) {
				if(action == MessagePopupActions.Cancel) {
					LogOut();
				}
				else if(action == MessagePopupActions.Accept) {
					PerpetuousObjectBehaviour.Instance.MenuController.GoToScreen("MenuCreateAccount");
				}
			});
		}
		else {
			GameObject go = PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("MessagePopup");
			MessagePopupBehaviour behaviour = go.GetComponent<MessagePopupBehaviour>();
			
			behaviour.Show(new MessagePopupConfig(new Dictionary<string, object>() {
				{"id", "crying"},
				{"text", "logout_confirmation_text"},
				{"accept", "button_accept"},
				{"cancel", "button_cancel"},
			}), delegate(MessagePopupActions action) {
				
				if(action == MessagePopupActions.Accept) {
					LogOut();
				}
			});
		}  
	}

	private void LogOut() {
		// Logout runs before navigation, so the prelogin screen opens with the session already
		// ended.
		PerpetuousObjectBehaviour.Instance.Account.DoLogOut();
		PerpetuousObjectBehaviour.Instance.MenuController.GoToScreen("MenuPrelogin");
	}

	private void EnableLoggoutButton() 
	{
		SettingsBehaviour settings = GameObjectUtil.GetComponentInFirstAncestor<SettingsBehaviour>(transform);
	}
}
