using System;
using System.Collections.Generic;
using Beetle.MenuController;
using Beetle.Util.Serialization;
using CyteTec.Application;
using UnityEngine;
using Beetle.Util.Localization;
using Framework;

public class FbButtonBehaviour : MonoBehaviour {

	public FbButtonBehaviour () {
	}

	/// <summary>
	/// Method with UI click.
	/// </summary>
	public void OnClick() {

		// The user is not register by facebook
		if(!Backend.instance.IsRegisterBy(RegisterType.fb)) {
			ConvertUserToFacebook();
		}
		// The user is register by facebook
		else {
			OpenFacebookWeb();
		}
	}

	/// <summary>
	/// Opens the Facebook web.
	/// </summary>
	private void OpenFacebookWeb() {
		// Nothing opens when fb_url is missing or empty.
		string url = ConfigAsset.Instance.GetValue("fb_url") as string;

		if(!String.IsNullOrEmpty(url)) {
			CyteTec.Application.Application.OpenURL(url, true);
		}
	}

	/// <summary>
	/// Converts the user to facebook.
	/// </summary>
	private void ConvertUserToFacebook() {
		FacebookMethods.Instance.FacebookAction(FacebookActions.convert_user, delegate(bool ok, BackendResponse response) {		
				// A failed call maps to -1 and falls through to the connection-retry popup. Only
				// status 0 keeps the progress HUD shown.
				int status = ok ? (int)response.Response["status"] : -1;

				// OK!
				if(status == 0) {
					GameStats.Instance.Set("facebookLinked", 1);

					// The accounts will be merged! 
					// Show what the new user is going to recieve of progress (vips, rubies, etc..)
					ICollection<InProgressObjects> listProgress = new LinkedList<InProgressObjects>();
					listProgress.Add(PerpetuousObjectBehaviour.Instance.Account.ProgressRemote);
					
					// Subscribed before Show. The handler detaches itself once progress reaches 1,
					// then goes to MainMenu and shows success.
					PerpetuousObjectBehaviour.Instance.progressHUD.progressBar.onProgressBarUpdated += OnProgressBarUpdated;
					PerpetuousObjectBehaviour.Instance.progressHUD.Show(listProgress);
					PerpetuousObjectBehaviour.Instance.Account.DoReboot();
					PerpetuousObjectBehaviour.Instance.Account.RefreshRemote();
				}
				// Usermail is repeated
				else if(status == 1) {
					MessagePopupPredefined.ShowError("Email Repetido");
				}
				// Username is repeated
				else if(status == 2) {
					MessagePopupPredefined.ShowError("Usuario Repetido");
				}
				// the registered user is registered previously
				else if(status == 3) {
					MessagePopupPredefined.ShowError("fb_user_registered");
				}
				// Mail doesn't match with dictionary_value
				else if(status == 5) { 
					MessagePopupPredefined.ShowError("mails_dont_match");
				}
				// Error Status Null
				else {
					MessagePopupPredefined.ShowConnectionTrial(null);
				}

				if(status != 0) {
					PerpetuousObjectBehaviour.Instance.progressHUD.Hide();
				}
			});
	}

	/// <summary>
	/// Shows the user conversion to facebook success.
	/// </summary>
	private void ShowUserConversionToFacebookSuccess() {

		GameStats.Instance.Set("facebookLinked", 1);

		string text = CyteTec.Localization.Localization.Localize("success_facebook");
		GameObject go = PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("MessagePopup");
		go.GetComponent<MessagePopupBehaviour>().Show("success", text, null, "Cerrar", null, null, null, true);
	}

	/// <summary>
	/// Ons the progress bar updated.
	/// </summary>
	/// <param name="instance">Instance.</param>
	/// <param name="progressBefore">Progress before.</param>
	private void OnProgressBarUpdated(ProgressBarBehaviour instance, float progressBefore) {
		// Progress at 1 or above counts as complete, and unsubscribing makes this run only once.
		if(instance.Progress >= 1) {
			instance.onProgressBarUpdated -= OnProgressBarUpdated;
			PerpetuousObjectBehaviour.Instance.MenuController.GoToScreen("MainMenu");
			ShowUserConversionToFacebookSuccess();
		}
	}
}
