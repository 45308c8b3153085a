using System;
using UnityEngine;

/// <summary>
/// The game's Facebook session: starts the Facebook SDK with the app id of the settings
/// ("FacebookAppId") and signs the player in when an action needs it.
/// </summary>
public class DallaBexFacebook : MonoBehaviour
{
	public const string CONFIGKEY_APP_ID = "FacebookAppId";
	public const string DEFAULT_SCOPE = "email";

	void Awake()
	{
		FB.Init(OnInitComplete, ConfigAsset.Instance.GetValue<string>(CONFIGKEY_APP_ID, "0"));
	}

	private void OnInitComplete()
	{
		Logging.LogDebug("Facebook ready for app {0}", FB.AppId);
	}

	/// <summary>
	/// Signs the player in to Facebook (with the permissions of scope) unless already signed in.
	/// </summary>
	/// <param name="onDone">Whether the player is signed in, and the error when not.</param>
	public void Login(string scope, Action<bool, string> onDone)
	{
		if (FB.IsLoggedIn)
		{
			onDone(true, null);
			return;
		}
		FB.Login(scope ?? DEFAULT_SCOPE, result => onDone(FB.IsLoggedIn, FB.IsLoggedIn ? null : result.Error ?? "Facebook login cancelled"));
	}
}
