using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Facebook;

/// <summary>
/// Backend actions done through Facebook. Each one signs the player in to Facebook first
/// (DallaBexFacebook) and answers onDone as the backend calls do; when the player cancels the
/// Facebook login or dialog, onDone gets false and a response whose error says so.
/// </summary>
public class FacebookMethods
{
	private const string COUNTRY = "ES";

	private static FacebookMethods instance;

	public static FacebookMethods Instance
	{
		get { return instance ?? (instance = new FacebookMethods()); }
	}

	/// <param name="postpro">Backend post-processes of a created user.</param>
	/// <param name="scope">Facebook permissions asked at login (DallaBexFacebook.DEFAULT_SCOPE when null).</param>
	public void FacebookAction(FacebookActions action, Action<bool, BackendResponse> onDone,
	                           Dictionary<string, Dictionary<string, string>> postpro = null, string scope = null)
	{
		PerpetuousObjectBehaviour.Instance.Facebook.Login(scope, (logged, error) => {
			if (!logged)
				onDone(false, Failure(error));
			else if (FacebookActions.login_fb == action)
				BackendMethods.DoLoginFb(FB.AccessToken, FB.AppId, FB.UserId, onDone);
			else if (FacebookActions.invite_friends == action)
				InviteFriends(onDone);
			else
				FB.API("/me?fields=name,email", HttpMethod.GET, result => {
					IDictionary me = null == result.Error ? MiniJSON.JsonDecode(result.Text) as IDictionary : null;
					if (null == me)
						onDone(false, Failure(result.Error));
					else if (FacebookActions.create_user == action)
						CreateUser(me, postpro, onDone);
					else
						ConvertUser(me, onDone);
				});
		});
	}

	private static void CreateUser(IDictionary me, Dictionary<string, Dictionary<string, string>> postpro, Action<bool, BackendResponse> onDone)
	{
		string gender = PerpetuousObjectBehaviour.Instance.Account.GetValueAs<string>("gender", "m");
		BackendMethods.CreateUserFb(UserName(me), me["email"] as string, AlbeRixConfig.AffiliateId, COUNTRY,
		                            FB.AccessToken, long.Parse(FB.AppId), FB.UserId,
		                            LanguageManager.instance.CurrentLanguage, gender, postpro, onDone);
	}

	private static void ConvertUser(IDictionary me, Action<bool, BackendResponse> onDone)
	{
		string userId = PerpetuousObjectBehaviour.Instance.Account.UserId.ToString();
		if (PerpetuousObjectBehaviour.Instance.Backend.IsAnonymous())
			BackendMethods.ConvertAnonymousToFb(userId, UserName(me), me["email"] as string, FB.AccessToken,
			                                    long.Parse(FB.AppId), FB.UserId, AlbeRixConfig.Community, onDone);
		else
			BackendMethods.ConvertInnToFb(userId, FB.AccessToken, long.Parse(FB.AppId), FB.UserId, AlbeRixConfig.Community, onDone);
	}

	private static void InviteFriends(Action<bool, BackendResponse> onDone)
	{
		FB.AppRequest(CyteTec.Localization.Localization.Localize("facebook_invite_message"), callback: result => {
			IDictionary answer = null == result.Error ? MiniJSON.JsonDecode(result.Text) as IDictionary : null;
			IList to = null != answer ? answer["to"] as IList : null;
			if (null == to || 0 == to.Count)
			{
				onDone(false, Failure(result.Error ?? "Facebook request cancelled"));
				return;
			}
			AccountBehaviour account = PerpetuousObjectBehaviour.Instance.Account;
			BackendMethods.RecommendFb(account.UserId.ToString(), account.GetValue("username") as string, AlbeRixConfig.Community,
			                           string.Join(AlbeRixConsts.SPLITTER_COMMA, to.Cast<object>()), AlbeRixConfig.GameName, onDone);
		});
	}

	/// <summary>
	/// A backend user name from the Facebook name: its letters and digits, at most the length allowed.
	/// </summary>
	private static string UserName(IDictionary me)
	{
		string name = Regex.Replace(me["name"] as string ?? string.Empty, "[^a-zA-Z0-9]", string.Empty);
		return name.Length > AlbeRixConsts.MAX_USERNAME_LENGTH ? name.Substring(0, AlbeRixConsts.MAX_USERNAME_LENGTH) : name;
	}

	private static BackendResponse Failure(string message)
	{
		BackendError error = new BackendError();
		error.Set(new Dictionary<string, object> { { "code", (int)BackendErrorsTypes.UNITY }, { "message", message } });
		return new BackendResponse(null, error);
	}
}
