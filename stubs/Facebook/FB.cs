// Stand-in for the Facebook SDK for Unity (FB, FBResult, its delegates, Facebook.HttpMethod): a sign-in
// service that nobody is signed in to. A login is cancelled and a request dialog is closed unanswered,
// unless a test has named the Facebook user that the next login gives (FB.GiveNextLogin); that user's
// "/me" answers its id, name and email. Answers come in the next frame, as the SDK's do.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook
{
    public enum HttpMethod { GET, POST, DELETE }
}

public delegate void InitDelegate();
public delegate void FacebookDelegate(FBResult result);

public class FBResult
{
    public FBResult(string text, string error = null) { Text = text; Error = error; }
    public string Text { get; private set; }
    public string Error { get; private set; }
}

public static class FB
{
    private static Dictionary<string, object> nextLogin, me;

    public static bool IsInitialized { get; private set; }
    public static bool IsLoggedIn { get { return me != null; } }
    public static string AppId { get; private set; } = "";
    public static string UserId { get; private set; } = "";
    public static string AccessToken { get; private set; } = "";

    /// <summary>Stand-in only: the next FB.Login signs in this Facebook user instead of being cancelled.</summary>
    public static void GiveNextLogin(string userId, string name, string email)
    {
        nextLogin = new Dictionary<string, object> { { "id", userId }, { "name", name }, { "email", email } };
    }

    public static void Init(InitDelegate onInitComplete, string appId)
    {
        AppId = appId;
        IsInitialized = true;
        if (onInitComplete != null) FrameLoop.Post(() => onInitComplete());
    }

    public static void Login(string scope, FacebookDelegate callback)
    {
        if (nextLogin != null)
        {
            me = nextLogin;
            nextLogin = null;
            UserId = (string)me["id"];
            AccessToken = "standin-token-" + UserId;
        }
        Answer(callback, IsLoggedIn
            ? MiniJSON.JsonEncode(new Dictionary<string, object> { { "is_logged_in", true }, { "user_id", UserId }, { "access_token", AccessToken } })
            : "{\"is_logged_in\":false,\"cancelled\":true}", null);
    }

    public static void Logout()
    {
        me = null;
        UserId = AccessToken = "";
    }

    public static void API(string query, Facebook.HttpMethod method, FacebookDelegate callback)
    {
        if (!IsLoggedIn) Answer(callback, null, "not logged in");
        else if (query.StartsWith("/me") && method == Facebook.HttpMethod.GET) Answer(callback, MiniJSON.JsonEncode(me), null);
        else Answer(callback, null, "unsupported request " + query);
    }

    public static void AppRequest(string message, string[] to = null, string title = "", FacebookDelegate callback = null)
    {
        Answer(callback, "{\"cancelled\":true}", null);
    }

    private static void Answer(FacebookDelegate callback, string text, string error)
    {
        if (callback != null) FrameLoop.Post(() => callback(new FBResult(text, error)));
    }
}
