/*
 * Wraps each backend action in a static method that builds a string-to-string parameter
 * dictionary, with the action name under the key action, and hands it to the Backend.instance
 * singleton through InvokeBackend. Every response is routed through OnDone, which first raises the
 * shared onBackendError event when the response reports failure and then calls the caller's onDone
 * with the success flag and the response. Methods that test onDone for null before calling OnDone
 * skip the error event entirely when no callback is given, while the others raise it either way.
 * Numbers, booleans and enums are sent as their ToString text, so booleans arrive as True or False
 * and enums as member names.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CyteTec.Text;
using com.valravo.CyteTec.Payment;

/// <summary>
/// Holds no instance state: every member is static, and the only shared value is the onBackendError
/// event, so requests can be fired from anywhere without creating an object.
/// </summary>
public class BackendMethods {
	/// <summary>
	/// Signature of the global failure hook; a handler receives the whole failed BackendResponse,
	/// not just the flag.
	/// </summary>
	public delegate void OnBackendError (BackendResponse response);
	/// <summary>
	/// Raised by OnDone for each failed response, including the responses of BackendMethods3, which
	/// forwards to the same OnDone. It starts as null and OnDone checks for null before raising it,
	/// so having no subscribers is allowed.
	/// </summary>
	public static event OnBackendError onBackendError = null;

	/// <summary>
	/// Asks for the objects owned by userId in one game; the response is handed to onDone unparsed,
	/// so callers read the object data from the BackendResponse themselves.
	/// </summary>
	public static void GetUserObjects(int userId, string concreteGameName, System.Action<bool, BackendResponse> onDone = null) {
		// Backend.instance is read at call time, so the backend singleton must already exist when
		// any method in this class is called.
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string>();
		param.Add("action", "GetUserObjects");
		param.Add("gameName", concreteGameName);
		param.Add("userId", userId.ToString());

		// The lambda captures onDone so it reaches OnDone when InvokeBackend completes; with
		// onDone null, OnDone still raises onBackendError on a failed response.
		backend.InvokeBackend(param, result => OnDone(result, onDone));
	}
	
	/// <summary>
	/// Both GetObjectData methods send the same action and differ only in how the object is named:
	/// this one by its numeric id, the next one by progId. Exactly one of the two keys is present
	/// in each request.
	/// </summary>
	public static void GetObjectDataFromId(int idObject, System.Action<bool, BackendResponse> onDone = null) {
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string>();
		param.Add("action", "GetObjectData");
		param.Add("id", idObject.ToString());

		backend.InvokeBackend(param, result => OnDone(result, onDone));
	}

	/// <summary>
	/// progId is sent as given, without a community key, unlike the progId calls in
	/// BackendMethods3.
	/// </summary>
	public static void GetObjectDataFromProgId(string progId, System.Action<bool, BackendResponse> onDone = null) {
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string>();
		param.Add("action", "GetObjectData");
		param.Add("progId", progId);
		
		backend.InvokeBackend(param, result => OnDone(result, onDone));
	}
	
	/// <summary>
	/// avatarConfig and avatarUrl are passed through as plain strings; nothing here encodes, checks
	/// or shortens them.
	/// </summary>
	public static void SetAvatarConfig(int userId, string avatarConfig, string avatarUrl, System.Action<bool, BackendResponse> onDone = null) {
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string>();
		param.Add("action", "SetAvatarConfig");
		param.Add("userId", userId.ToString());
		param.Add("avatarConfig", avatarConfig);
		param.Add("avatarUrl", avatarUrl);

		backend.InvokeBackend(param, result => OnDone(result, onDone));
	}

	/// <summary>
	/// Returns the stats of userId for one game name; both values are sent as text and the result
	/// is read from the raw response.
	/// </summary>
	public static void GetUserStats (int userId, string gameName, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string>();
		param.Add("action", "GetUserStats");
		param.Add("userId", userId.ToString ());
		param.Add("gameName", gameName);

		backend.InvokeBackend(param, result => OnDone(result, onDone));
	}

	/// <summary>
	/// NotifyLogin and NotifyLogout send the same five keys and differ only in the action name, so
	/// a change to the device fields usually belongs in both.
	/// </summary>
	public static void NotifyLogin (int userId, string gameName, string deviceId, string deviceModel, string deviceType, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string>();
		param.Add("action", "NotifyLogin");
		param.Add("userId", userId.ToString ());
		param.Add("gameName", gameName);
		param.Add("deviceId", deviceId);
		param.Add("deviceModel", deviceModel);
		param.Add("deviceType", deviceType);

		backend.InvokeBackend(param, result => OnDone(result, onDone));
	}

	/// <summary>
	/// Mirror of NotifyLogin for the end of a session; the device fields are sent exactly as
	/// passed, including null values.
	/// </summary>
	public static void NotifyLogout (int userId, string gameName, string deviceId, string deviceModel, string deviceType, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string>();
		param.Add("action", "NotifyLogout");
		param.Add("userId", userId.ToString ());
		param.Add("gameName", gameName);
		param.Add("deviceId", deviceId);
		param.Add("deviceModel", deviceModel);
		param.Add("deviceType", deviceType);

		backend.InvokeBackend(param, result => OnDone(result, onDone));
	}

	/// <summary>
	/// Older achievement call: it reuses the NotifyObjectConsecution action with a fixed amount of
	/// 1 and the fixed motive conseguido instead of taking them from the caller.
	/// AccomplishAchievement3 in BackendMethods3 sends the same action with entityId and a version
	/// key.
	/// </summary>
	public static void AccomplishAchievement(int userId, int objectId, string conceteGameName, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string>();
		param.Add("action", "NotifyObjectConsecution");
		param.Add("userId", userId.ToString());
		param.Add("objectId", objectId.ToString());
		param.Add("amount", "1");
		param.Add("gameName", conceteGameName);
		param.Add("motive", "conseguido");

		backend.InvokeBackend(param, result => OnDone(result, onDone));
	}
	
	/// <summary>
	/// Obsolete with true makes any call from non-obsolete code a compile error. This overload
	/// forwards with credits 0, so the credits key is still sent, as 0.
	/// </summary>
	[Obsolete("Use BackendMethods3.NotifyObjectConsecution", true)]
	public static void NotifyObjectConsecution (int userId, int objectId, int amount, string conceteGameName, ConsecutionMotive motive, System.Action<bool, BackendResponse> onDone = null)
	{
		NotifyObjectConsecution(userId, objectId, amount, conceteGameName, motive, 0, onDone);
	}
	
	/// <summary>
	/// Builds the full single-object consecution request; the motive enum goes out as its member
	/// name and credits as decimal text.
	/// </summary>
	[Obsolete("Use BackendMethods3.NotifyObjectConsecution", true)]
	public static void NotifyObjectConsecution (int userId, int objectId, int amount, string conceteGameName, ConsecutionMotive motive, int credits, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string>();
		param.Add("action", "NotifyObjectConsecution");
		param.Add("userId", userId.ToString ());
		param.Add("objectId", objectId.ToString ());
		param.Add("amount", amount.ToString ());
		param.Add("gameName", conceteGameName);
		param.Add("motive", motive.ToString ());
		param.Add("credits", credits.ToString ());

		backend.InvokeBackend(param, result => OnDone(result, onDone));
	}

	
	/// <summary>
	/// Takes the motive as text and converts it to ConsecutionMotive before delegating to the enum
	/// overload, which then adds credits 0.
	/// </summary>
	[Obsolete("Use BackendMethods3.NotifyObjectConsecution", true)]
	public static void NotifyObjectConsecution (int objectId, int amount, string motive, int useridInt, string gameName, System.Action<bool, BackendResponse> onDone = null)
	{
		// Enum.Parse is case-sensitive here and throws ArgumentException when the text names no
		// member, so a bad motive fails before any request is built and onDone is never called.
		ConsecutionMotive motivetype = (ConsecutionMotive)Enum.Parse(typeof(ConsecutionMotive), motive);
		NotifyObjectConsecution (useridInt, objectId, amount, gameName, motivetype, onDone);
	}


	/// <summary>
	/// Batch form: one request carries several objects as parallel comma-joined lists, so
	/// objectIds, amounts and credits must line up position by position. The motive is sent as the
	/// caller's text, not parsed.
	/// </summary>
	[Obsolete("Use BackendMethods3.NotifyObjectConsecution", true)]
	public static void NotifyObjectsConsecution (int userId, string conceteGameName, string motive, List<int> objectIds, List<int> amounts, List<int> credits, System.Action<bool, BackendResponse> onDone = null)
	{
		//amounts is optional.. defaults to 1.
		if (amounts == null) {
			// When amounts is null a list with one entry of 1 per id is built; for objectIds [4,
			// 7, 9] that gives amounts [1, 1, 1]. objectIds itself must not be null, since its
			// Count is read here.
			amounts = new List<int> (objectIds.Count);
			foreach (var id in objectIds)
				amounts.Add (1);
		}

		// One tokenizer built with a comma delimiter turns each list into a single string, so the
		// server receives each list as one comma-separated value.
		ReusableStringTokenizer srt = new ReusableStringTokenizer(null,",");
		string idsStr = srt.toString(objectIds);
		string amountsStr = srt.toString(amounts);
		// A null credits list is sent as an empty string rather than leaving the key out, so the
		// credits key is always present.
		string creditsStr = credits != null ? srt.toString(credits) : string.Empty;

		Backend backend = Backend.instance;
		var param = new Dictionary<string, string>();
		param.Add("action", "NotifyObjectsConsecution");
		param.Add("userId", userId.ToString());
		param.Add("gameName", conceteGameName);
		param.Add("motive", motive);
		param.Add("objectIds", idsStr);
		param.Add("amounts", amountsStr);
		param.Add("credits", creditsStr);

		backend.InvokeBackend(param, result => OnDone(result, onDone));
	}

	/// <summary>
	/// Single-object use report; the motive here is a UseMotive, while the consecution calls take
	/// ConsecutionMotive.
	/// </summary>
	[Obsolete("Use BackendMethods3.NotifyObjectAction", true)]
	public static void NotifyObjectUse(int objectId, int amount, UseMotive motive, int userid, string gameName, System.Action<bool, BackendResponse> onDone = null) 
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string>();
		param.Add("action", "NotifyObjectUse");
		param.Add("userId", userid.ToString());
		param.Add("gameName", gameName);
		param.Add("motive", motive.ToString());
		param.Add("objectId", objectId.ToString());
		param.Add("amount", amount.ToString());

		backend.InvokeBackend(param, result => OnDone(result, onDone));
	}

	[Obsolete("Use BackendMethods3.NotifyObjectAction", true)]
	public static void NotifyObjectsUse (UseMotive motive, List<int> objectIds, int useridInt, string gamename, System.Action<bool, BackendResponse> onDone = null)
	{
		// Forwards with null amounts and credits, so every object is reported with amount 1 and an
		// empty credits value.
		NotifyObjectsUse (useridInt, gamename, motive, objectIds, null, null, onDone);
	}

	/// <summary>
	/// Same flow as NotifyObjectsConsecution, but with the action NotifyObjectsUse and an enum
	/// motive sent as its member name.
	/// </summary>
	[Obsolete("Use BackendMethods3.NotifyObjectAction", true)]
	public static void NotifyObjectsUse (int userId, string conceteGameName, UseMotive motive, List<int> objectIds, List<int> amounts, List<int> credits, System.Action<bool, BackendResponse> onDone = null) 
	{
		//amounts is optional.. defaults to 1.
		if (amounts == null) {
			// The default list has one 1 per object id, so two ids give amounts [1, 1]; objectIds
			// must not be null.
			amounts = new List<int>(objectIds.Count);
			foreach(var id in objectIds) amounts.Add(1);
		}

		ReusableStringTokenizer srt = new ReusableStringTokenizer(null,",");
		string idsStr = srt.toString(objectIds);
		string amountsStr = srt.toString(amounts);
		// As in the consecution batch, a null credits list becomes an empty string so the key is
		// always sent.
		string creditsStr = credits != null ? srt.toString(credits) : string.Empty;

		Backend backend = Backend.instance;
		var param = new Dictionary<string, string>();
		param.Add("action", "NotifyObjectsUse");
		param.Add("userId", userId.ToString());
		param.Add("gameName", conceteGameName);
		param.Add("motive", motive.ToString());
		param.Add("objectIds", idsStr);
		param.Add("amounts", amountsStr);
		param.Add("credits", creditsStr);

		backend.InvokeBackend(param, result => OnDone(result, onDone));
	}

	[Obsolete("Use BackendMethods3.NotifyObjectConsecution", true)]
	public static void NotifyObjectsConsecution (string motive, List<int> objectIds, List<int> amounts, List<int> credits, int useridInt, string gamename, System.Action<bool, BackendResponse> onDone = null)
	{
		// Only the argument order differs from the userId-first overload; amounts and credits are
		// passed on unchanged, nulls included.
		NotifyObjectsConsecution (useridInt, gamename, motive, objectIds, amounts, credits, onDone);
	}

	/// <summary>
	/// The guid ties a match start to its NotifyGameEnd; participants and winners are strings the
	/// caller has already formatted.
	/// </summary>
	public static void NotifyGameStart (string guid, string conceteGameName, string participants, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string>();
		param.Add("action", "NotifyGameStart");
		param.Add("guid", guid);
		param.Add("gameName", conceteGameName);
		param.Add("participants", participants);

		backend.InvokeBackend(param, result => OnDone(result, onDone));
	}

	/// <summary>
	/// Sends the NotifyObjectAmount action with the same fields as the single-object consecution
	/// call, without credits.
	/// </summary>
	[Obsolete("Use BackendMethods3.NotifyObjectAction", true)]
	public static void NotifyObjectAmount(int userId, int objectId, int amount, string conceteGameName, ConsecutionMotive motive, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string>();
		param.Add("action", "NotifyObjectAmount");
		param.Add("userId", userId.ToString ());
		param.Add("objectId", objectId.ToString ());
		param.Add("amount", amount.ToString ());
		param.Add("gameName", conceteGameName);
		param.Add("motive", motive.ToString ());

		backend.InvokeBackend(param, result => OnDone(result, onDone));
	}

	/// <summary>
	/// The guid must be the one sent with NotifyGameStart for the same match.
	/// </summary>
	public static void NotifyGameEnd (string guid, string winners, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string>();
		param.Add("action", "NotifyGameEnd");
		param.Add("guid", guid);
		param.Add("winners", winners);

		backend.InvokeBackend(param, result => OnDone(result, onDone));
	}

	/// <summary>
	/// Sends the store key even when the caller has no store, as the overload below passes an empty
	/// string.
	/// </summary>
	public static void GetAllGames (string gameName, string store, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "GetAllGames");
		param.Add ("gameName", gameName);
		param.Add ("store", store);
		
		// An anonymous delegate instead of a lambda; it behaves the same way and forwards the
		// response to OnDone.
		backend.InvokeBackend (param, delegate(BackendResponse result) {
			OnDone (result, onDone);
		});
	}

	public static void GetAllGames (string gameName, System.Action<bool, BackendResponse> onDone = null)
	{
		// The two-argument GetAllGames and GetGameInfo overloads send store as an empty string, so
		// the store key is always present.
		GetAllGames (gameName, string.Empty, onDone);
	}

	/// <summary>
	/// Same key set as GetAllGames, under the action GetGameInfo.
	/// </summary>
	public static void GetGameInfo (string gameName, string store, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "GetGameInfo");
		param.Add ("gameName", gameName);
		param.Add ("store", store);
		
		backend.InvokeBackend (param, result => OnDone (result, onDone));
	}

	public static void GetGameInfo (string gameName, System.Action<bool, BackendResponse> onDone = null)
	{
		GetGameInfo (gameName, string.Empty, onDone);
	}

	/// <summary>
	/// FriendshipRequest and the id-based FriendshipRemove name the second user with the key
	/// userIdAmigo, not userIdFriend.
	/// </summary>
	public static void FriendshipRequest (int userId, int userIdFriend, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string>();
		param.Add("action", "FriendshipRequest");
		param.Add("userId", userId.ToString());
		param.Add("userIdAmigo", userIdFriend.ToString());

		backend.InvokeBackend(param, result => OnDone(result, onDone));
	}

	/// <summary>
	/// The friendship is addressed by its own id rather than by the two user ids, and the state
	/// enum goes out as its member name.
	/// </summary>
	public static void FriendshipUpdate (int friendshipId, FriendshipoUpdateState state, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string>();
		param.Add("action", "FriendshipUpdate");
		param.Add("friendshipId", friendshipId.ToString());
		param.Add("state", state.ToString());
		
		backend.InvokeBackend(param, result => OnDone(result, onDone));
	}

	public static void FriendshipRemove (int userId, int userIdFriend, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string>();
		param.Add("action", "FriendshipRemove");
		param.Add("userId", userId.ToString());
		param.Add("userIdAmigo", userIdFriend.ToString());
		
		backend.InvokeBackend(param, result => OnDone(result, onDone));
	}

	/// <summary>
	/// Fetches pending friendship notifications for userId; the result stays in the raw response.
	/// </summary>
	public static void FriendshipNotifications (int userId, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string>();
		param.Add("action", "FriendshipNotifications");
		param.Add("userId", userId.ToString());
		
		backend.InvokeBackend(param, result => OnDone(result, onDone));
	}

	/// <summary>
	/// Builds the achievement post from locally cached game data: the object's consecutionText and
	/// achievement texture are packed into one JSON config string before the request is sent.
	/// </summary>
	public static void NotificationPostAchievement (int userId, string community, string gameName, int objectId, System.Action<bool, BackendResponse> onDone = null)
	{

		// The lookup goes through PerpetuousObjectBehaviour.Instance.GameInfo, so that singleton
		// and its game info must be loaded first; it runs synchronously, before any network work.
		var subobject = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects[objectId];
		// The as cast yields null when the stored value is not a string, and that null is encoded
		// into the config as it is.
		var consecutionText = subobject["consecutionText"] as string;
		// The texture is read from the object's extra data under the achievement_texture key, with
		// string.Empty passed as the second argument.
		var img = subobject.GetExtraData(AlbeRixGameObjectTypeInfo.achievement_texture, string.Empty);
		var config = new Dictionary<string, object>() {
			{ "consecutionText", consecutionText },
			{ "texture", img }
		};

		// MiniJSON turns the two-entry dictionary into one string, which travels as the single
		// config parameter.
		var configJson = MiniJSON.JsonEncode(config);

		Backend backend = Backend.instance;
		var param = new Dictionary<string, string>();
		param.Add("action", "NotificationPost");
		param.Add("userId", userId.ToString());
		param.Add("community", community);
		param.Add("type", "achievement");
		// This action uses the lowercase key gamename, unlike the gameName key used elsewhere in
		// the file.
		param.Add("gamename", gameName);
		param.Add("config", configJson);
		
		// OnDone runs only when onDone is set, so a failed post with no callback does not raise
		// onBackendError.
		backend.InvokeBackend(param, result => {
			if (onDone != null)
				OnDone(result, onDone);
		});
	}

	/// <summary>
	/// Marks one notification by its numeric id; the id is sent as decimal text.
	/// </summary>
	public static void NotifyNotification (int notificationId, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string>();
		param.Add("action", "NotifyNotification");
		param.Add("notificationId", notificationId.ToString());
		
		backend.InvokeBackend(param, result => OnDone(result, onDone));
	}

	/// <summary>
	/// Wraps the single event in a one-element list before encoding, so the events value is always
	/// a JSON array and the action is the plural NotifyEvents.
	/// </summary>
	public static void NotifyEvent (Dictionary<string, object> theEvent, System.Action<bool, BackendResponse> onDone = null)
	{
		List<object> events = new List<object>();
		events.Add(theEvent);
		
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string>();
		param.Add("action", "NotifyEvents");
		param.Add("events", MiniJSON.JsonEncode(events));
		
		backend.InvokeBackend(param, result => OnDone(result, onDone));
	}

	/// <summary>
	/// Sends Backend.instance.timestampDiff with the user name or mail; the value is read when the
	/// request is built, not when it is sent.
	/// </summary>
	public static void ResetPass(string user_or_mail, string localization, System.Action<bool, BackendResponse> onDone = null)
	{
		var param = new Dictionary<string, string> {
			{ "action", "ResetPass" },
			{ "user_or_mail", user_or_mail },
			{ "timestampDiff", Backend.instance.timestampDiff.ToString() },
		};
		// The loc key is set only when localization is not null; the indexer is used, so it cannot
		// clash with a key already in the initializer.
		if (localization != null) param["loc"] = localization;
		Backend.instance.InvokeBackend(param, result => OnDone(result, onDone));	
	}

	public static void ResetPass(string user_or_mail, System.Action<bool, BackendResponse> onDone = null)
	{
		// Forwards with a null localization, so no loc key is sent.
		ResetPass(user_or_mail, null, onDone);
	}

	
	public static void GetRewards_ (string gameName, RewardSituation situation, int userId, ConsecutionMotive motive, Dictionary<string,string> context = null, System.Action<bool, BackendResponse> onDone = null)
	{
		// Forwards with credits 0, so the credits key is always sent.
		GetRewards_(gameName, situation, userId, motive, 0, context, onDone);
	}

	/// <summary>
	/// Works on the caller's context dictionary: the standard keys are added into it in place, and
	/// that same dictionary becomes the request.
	/// </summary>
	public static void GetRewards_ (string gameName, RewardSituation situation, int userId, ConsecutionMotive motive, int credits, Dictionary<string, string> context = null, System.Action<bool, BackendResponse> onDone = null)
	{
		// Without a context a fresh dictionary is used, so only the standard keys go out.
		if (context == null) {
			context = new Dictionary<string, string>();
		}

		// Dictionary.Add throws ArgumentException on an existing key, so the context must not
		// already hold action, gameName, situation, userId, motive, credits or context_version.
		// Passing the same context to a second call fails for this reason, because the first call
		// left those keys in it.
		context.Add("action", "GetRewards");
		context.Add("gameName", gameName);
		context.Add("situation", situation.ToString());
		context.Add("userId", userId.ToString());
		context.Add("motive", motive.ToString());
		context.Add("credits", credits.ToString());
		// context_version is taken from ConfigAsset.Instance.VersionName when the request is
		// built.
		context.Add("context_version", ConfigAsset.Instance.VersionName);
		Backend.instance.InvokeBackend(context, result => OnDone(result, onDone));
	}

	/// <summary>
	/// Picks the action from the sign of amount and always sends a non-negative value: 50 becomes
	/// AddCredits with 50, -30 becomes SubCredits with 30, and 0 falls to the else branch and sends
	/// SubCredits with 0.
	/// </summary>
	public static void ChangeCredits (int userId, int amount, System.Action<bool, BackendResponse> done) 
	{
		string call = null;
		if (amount > 0) 
			call = "AddCredits";
		else {
			call = "SubCredits";
			amount = -amount;
		}
		
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", call);
		param.Add ("userId", userId.ToString());
		param.Add ("amount", amount.ToString());
		
		// done is not optional here, but a null value still goes through OnDone, which then only
		// raises the error event on failure.
		backend.InvokeBackend (param, result => OnDone(result, done));
	}
	
	/// <summary>
	/// Lists the transactions of userId; the response is passed back unparsed.
	/// </summary>
	public static void ConsultTransactions (int userId, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "ConsultTransactions");
		param.Add ("userId", userId.ToString ());
		
		backend.InvokeBackend (param, result => OnDone(result, onDone));
	}
	
	/// <summary>
	/// RegisterTransaction and RegisterTransactionCompleted send the same purchase fields, and the
	/// completed variant adds gameName. price is converted with float.ToString, which follows the
	/// current culture's number format.
	/// </summary>
	public static void RegisterTransaction (int userId, string transactionId, int amount, float price, string callbackId, string callbackDealer, string currency, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "RegisterTransaction");
		param.Add ("userId", userId.ToString ());
		param.Add ("transactionId", transactionId);
		param.Add ("amount", amount.ToString ());
		param.Add ("price", price.ToString ());
		param.Add ("callbackId", callbackId);
		param.Add ("callbackDealer", callbackDealer);
		param.Add ("currency", currency);
		
		// With no onDone, OnDone is skipped, so failures of these transaction calls reach
		// onBackendError only when a callback is given.
		backend.InvokeBackend (param, result => {
			if (onDone != null)
				OnDone(result, onDone);
		});
	}

	public static void RegisterTransactionCompleted (int userId, string gameName, string transactionId, int amount, float price, string callbackId, string callbackDealer, string currency, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "RegisterTransactionCompleted");
		param.Add ("userId", userId.ToString ());
		param.Add ("gameName", gameName);
		param.Add ("transactionId", transactionId);
		param.Add ("amount", amount.ToString ());
		param.Add ("price", price.ToString ());
		param.Add ("callbackId", callbackId);
		param.Add ("callbackDealer", callbackDealer);
		param.Add ("currency", currency);
		
		backend.InvokeBackend (param, result => {
			if (onDone != null)
				OnDone(result, onDone);
		});
	}

	/// <summary>
	/// Refers to an already registered transaction by transactionId alone.
	/// </summary>
	public static void NotifyTransaction (int userId, string transactionId, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "NotifyTransaction");
		param.Add ("userId", userId.ToString ());
		param.Add ("transactionId", transactionId);
		
		backend.InvokeBackend (param, result => {
			if (onDone != null)
				OnDone(result, onDone);
		});
	}

	/// <summary>
	/// Attaches the fb identity given by fbAppId, fbId and fbAccessToken to an existing userId;
	/// fbAppId is taken as a string here.
	/// </summary>
	public static void LinkUser2Fb (int userId, string fbAppId, string fbId, string fbAccessToken, System.Action<bool, BackendResponse> onDone = null) 
	{	
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "LinkUser2Fb");
		param.Add ("fbAppId", fbAppId);
		param.Add ("fbAccessToken", fbAccessToken);
		param.Add ("userId", userId.ToString ());
		param.Add ("fbId", fbId);
		
		backend.InvokeBackend (param, result => {
			if (onDone != null)
				OnDone(result, onDone);
		});
	}

	/// <summary>
	/// Registration call that takes every field as a separate argument and sends pass under the key
	/// password; it adds no register key.
	/// </summary>
	public static void CreateUser (
			int affiliateId,
			string country,
			string language,
			string email,
			string locale,
			string username,
			string pass,
			string gender,
			System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "CreateUser");
		param.Add ("affiliateId", affiliateId.ToString());
		param.Add ("country", country);
		param.Add ("language", language);
		param.Add ("email", email);
		param.Add ("locale", locale);
		param.Add ("username", username);
		param.Add ("password", pass);
		param.Add ("gender", gender);

		backend.InvokeBackend (param, result => {
			if (onDone != null)
				OnDone(result, onDone);
		});
	}

	/// <summary>
	/// Starts from the shared basic parameters and marks the registration type with register set to
	/// inn; the three CreateUser helpers differ only in that value and the credentials they add.
	/// </summary>
	public static void CreateUserInn(
			string username,
			string email,
			int affiliateId,
			string country,
			string password,
			string language = "English",
			string gender = "m",
			Dictionary<string, Dictionary<string, string>> postpro = null,
			System.Action<bool, BackendResponse> onDone = null)
	{
		var param = CreateUserBasicParams(username, affiliateId, country, language, gender, postpro);
		// These Add calls throw ArgumentException if a postpro group already put the same key,
		// such as email or password, into the dictionary.
		param.Add("register", "inn");
		param.Add("email", email);
		param.Add("password", password);
		CreateUser(param, onDone);
	}

	public static void CreateUserFb(
			string username,
			string email,
			int affiliateId,
			string country,
			string fbAccessToken,
			long fbAppId,
			string fbId,
			string language = "English",
			string gender = "m",
			Dictionary<string, Dictionary<string, string>> postpro = null,
			System.Action<bool, BackendResponse> onDone = null)
	{

		// fbAppId is a long here and is converted to text; DoLoginFb and LinkUser2Fb take it as a
		// string instead.
		var param = CreateUserBasicParams(username, affiliateId, country, language, gender, postpro);
		param.Add("register", "fb");
		param.Add("email", email);
		param.Add("fbAccessToken", fbAccessToken);
		param.Add("fbAppId", fbAppId.ToString());
		param.Add("fbId", fbId);
		CreateUser(param, onDone);
	}

	public static void CreateUserAnonymous(
			string username,
			int affiliateId,
			string country,
			string language = "English",
			string gender = "m",
			Dictionary<string, Dictionary<string, string>> postpro = null,
			System.Action<bool, BackendResponse> onDone = null)
	{

		// Anonymous registration adds no email or credentials, only register set to anonymous.
		var param = CreateUserBasicParams(username, affiliateId, country, language, gender, postpro);
		param.Add("register", "anonymous");
		CreateUser(param, onDone);
	}

	/// <summary>
	/// Returns the common CreateUser keys plus every key from the postpro groups, and records the
	/// group names under the postpro key.
	/// </summary>
	private static Dictionary<string, string> CreateUserBasicParams(
			string username,
			int affiliateId,
			string country,
			string language,
			string gender,
			Dictionary<string, Dictionary<string, string>> postpro)
	{

		// The base keys come first, so the postpro values copied below can replace them.
		var ret = new Dictionary<string, string>() { 
			{ "action", "CreateUser" },
			{ "username", username },
			{ "affiliateId", affiliateId.ToString() },
			{ "language", language },
			{ "country", country },
			{ "gender", gender },
		};
		var postproKeys = new List<string>();
		// A null postpro is replaced by an empty one, so the loops run zero times and postpro is
		// sent as an empty string.
		if (postpro == null) postpro = new Dictionary<string, Dictionary<string, string>>();

		// Worked example: postpro {news: {optin: 1}, ref: {code: x}} adds optin=1 and code=x and
		// sets postpro to news,ref, in the dictionary's enumeration order.
		foreach (var entry in postpro) {
			postproKeys.Add(entry.Key);
			foreach (var param in entry.Value) {
				// The indexer overwrites, so a group key equal to a base key such as username
				// replaces the base value, and a later group replaces the same key set by an
				// earlier one.
				ret[param.Key] = param.Value;
			}
		}
		// No groups gives an empty string; the key is always present.
		ret["postpro"] = string.Join(",", postproKeys.ToArray());
		return ret;
	}
	
	/// <summary>
	/// Sends a prepared dictionary unchanged, so the caller must include the action key. With
	/// onDone null nothing is called back and onBackendError is not raised.
	/// </summary>
	public static void CreateUser(Dictionary<string, string> param, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend.instance.InvokeBackend(param, result => {
			if (onDone != null) OnDone(result, onDone);
		});
	}

	/// <summary>
	/// Every GetUserInfo overload ends in the string-id form with detailed and info; the int forms
	/// convert the id with ToString, and the short forms default detailed to false and info to
	/// null.
	/// </summary>
	public static void GetUserInfo (int userid, string gameName, string fbAppId, System.Action<bool, BackendResponse> onDone = null) 
	{
		GetUserInfo (userid.ToString(), gameName, fbAppId, onDone);
	}

	public static void GetUserInfo (int userid, string gameName, string fbAppId, bool detailed, System.Action<bool, BackendResponse> onDone = null) 
	{
		GetUserInfo (userid.ToString (), gameName, fbAppId, detailed, onDone, null);
	}

	public static void GetUserInfo (string userid, string gameName, string fbAppId, bool detailed, System.Action<bool, BackendResponse> onDone = null, List<string> info = null) 
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "GetUserInfo");
		param.Add ("userId", userid);
		param.Add ("gameName", gameName);
		param.Add ("fbAppId", fbAppId);
		// detailed is sent as bool.ToString, that is True or False.
		param.Add ("detailed", detailed.ToString());
		
		// Each info entry is followed by a comma, so [name, mail] becomes name,mail, with a
		// trailing comma; an empty list sends an empty string, and a null list leaves the info key
		// out.
		if (info != null) {
			string s = string.Empty;
			foreach (var str in info) {
				s += str + ",";
			}
			param.Add ("info", s);
		}


		// OnDone runs only when onDone is set, so with no callback a failure raises no error
		// event.
		backend.InvokeBackend (param, result => {
			if (onDone != null)
				OnDone(result, onDone);
		});
	}

	public static void GetUserInfo (string userid, string gameName, string fbAppId, System.Action<bool, BackendResponse> onDone = null) 
	{
		GetUserInfo (userid, gameName, fbAppId, false, onDone, null);
	}

	public static void SetUserInfo (string userId, BackendUserInfoData data, System.Action<bool, BackendResponse> onDone = null) 
	{
		// Wraps the single item in a one-element list and reuses the collection overload.
		SetUserInfo (userId, new List<BackendUserInfoData> {data}, onDone);
	}

	/// <summary>
	/// Converts each BackendUserInfoData with ToJSONObject and serializes the list with a MiniJSON
	/// instance, so the data key always holds a JSON array, empty for an empty collection.
	/// </summary>
	public static void SetUserInfo (string userId, ICollection<BackendUserInfoData> data, System.Action<bool, BackendResponse> onDone = null)
	{
		var lst = new List<object> ();
		foreach (var a in data) {
			lst.Add(a.ToJSONObject());
		}

		string e = new MiniJSON ().JsonSerialize (lst);

		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "SetUserInfo");
		param.Add ("userId", userId);
		param.Add ("data", e);
		
		backend.InvokeBackend (param, result => OnDone(result, onDone));	
	}


	/// <summary>
	/// Takes objects that are already in JSON form and encodes them with the static
	/// MiniJSON.JsonEncode, skipping the ToJSONObject step.
	/// </summary>
	public static void SetUserInfo (string userId, List<object> data, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "SetUserInfo");
		param.Add ("userId", userId);
		param.Add ("data", MiniJSON.JsonEncode (data));
		
		backend.InvokeBackend (param, result => OnDone(result, onDone));	
	}
	
	/// <summary>
	/// Points are reported for a game and user together with a date stamp built on the client.
	/// </summary>
	public static void NotifyUserPoints(int points, string gameName, string userid, System.Action<bool, BackendResponse> onDone = null) 
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "NotifyUserPoints");
		param.Add ("gameName", gameName);
		param.Add ("points", points.ToString());
		param.Add ("userId", userid);
		// The date comes from DateTime.Today on the client clock, written as a four-digit year, a
		// two-digit month and a two-digit day joined by hyphens.
		param.Add ("date", String.Format("{0:yyyy-MM-dd}", DateTime.Today));
		
		backend.InvokeBackend (param, result => {
			if (onDone != null)
				OnDone(result, onDone);
		});
	}

	/// <summary>
	/// Plain DoLogin sends language and no register key; DoLoginInn and DoLoginFb send the same
	/// DoLogin action with register set to inn or fb and their own credentials.
	/// </summary>
	public static void DoLogin (string user_or_mail, string password, string language, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "DoLogin");
		param.Add ("user_or_mail", user_or_mail);
		param.Add ("password", password);
		param.Add ("language", language);
		
		backend.InvokeBackend (param, result => {
			if (onDone != null)
				OnDone(result, onDone);
		});
	}

	/// <summary>
	/// Credentials only: no language key is sent with this login.
	/// </summary>
	public static void DoLoginInn (string user_or_mail, string password, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "DoLogin");
		param.Add ("register", "inn");
		param.Add ("user_or_mail", user_or_mail);
		param.Add ("password", password);
		
		backend.InvokeBackend (param, result => {
			if (onDone != null)
				OnDone(result, onDone);
		});
	}
	
	/// <summary>
	/// Logs in by the fb token and ids, with no password.
	/// </summary>
	public static void DoLoginFb (string fbAccessToken, string fbAppId, string fbId, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "DoLogin");
		param.Add ("register", "fb");
		param.Add ("fbAccessToken", fbAccessToken);
		param.Add ("fbAppId", fbAppId);
		param.Add ("fbId", fbId);
		
		backend.InvokeBackend (param, result => {
			if (onDone != null)
				OnDone(result, onDone);
		});
	}
	
	/// <summary>
	/// Reads the credit balance of userid; userid is already a string, so ToString leaves it as it
	/// is.
	/// </summary>
	public static void GetCredits (string userid, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "GetCredits");
		param.Add ("userId", userid.ToString());
		
		backend.InvokeBackend (param, result => {
			if (onDone != null)
				OnDone(result, onDone);
		});
	}
	
	/// <summary>
	/// Returns the stored mail of userid in the raw response.
	/// </summary>
	public static void GetUserMail(string userid, System.Action<bool, BackendResponse> onDone = null) 
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "GetUserMail");
		param.Add ("userId", userid.ToString());
		
		backend.InvokeBackend (param, result => {
			if (onDone != null)
				OnDone(result, onDone);
		});	
	}

	/// <summary>
	/// AddCredits and SubCredits send amount exactly as given, with no sign handling; ChangeCredits
	/// is the method that chooses between them from the sign.
	/// </summary>
	public static void AddCredits(int amount, string userid, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "AddCredits");
		param.Add ("amount", amount.ToString());
		param.Add ("userId", userid);
		
		backend.InvokeBackend (param, result => {
			if (onDone != null)
				OnDone(result, onDone);
		});		
	}

	public static void SubCredits(int amount, string userid, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "SubCredits");
		param.Add ("amount", amount.ToString());
		param.Add ("userId", userid);
		
		backend.InvokeBackend (param, result => {
			if (onDone != null)
				OnDone(result, onDone);
		});			
	}

	/// <summary>
	/// Separate FbLogin action that sends profile fields (user name, gender, email) along with the
	/// token, unlike DoLoginFb, which sends only the credentials.
	/// </summary>
	public static void FbLogin (string fbAppId, string fbUserName, string fbAccessToken, string fbId, string gender, string mail, System.Action<bool, BackendResponse> onDone = null)
	{	
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "FbLogin");
		param.Add ("fbAppId", fbAppId);
		param.Add ("fbUserName", fbUserName);
		param.Add ("fbAccessToken", fbAccessToken);
		param.Add ("fbId", fbId);
		param.Add ("gender", gender);	
		param.Add ("email", mail);

		backend.InvokeBackend (param, result => {
			if (onDone != null)
				OnDone(result, onDone);
		});
	}
	
	/// <summary>
	/// Carries nothing but the action key; BackendMethods3.GetLocalInfo adds a version and parses
	/// the result.
	/// </summary>
	public static void GetLocalInfo (System.Action<bool, BackendResponse> onDone = null) 
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "GetLocalInfo");
		
		backend.InvokeBackend (param, result => OnDone (result, onDone));
	}
	
	/// <summary>
	/// Central completion step for this class and BackendMethods3. The error event fires before the
	/// callback, so onBackendError handlers see a failure before the caller's own handler runs, and
	/// onDone gets result.Result as its flag.
	/// </summary>
	public static void OnDone(BackendResponse result, System.Action<bool, BackendResponse> onDone = null)
	{
		// The event is raised only for failed responses and only when at least one handler is
		// attached.
		if(onBackendError != null && !result.Result)
			onBackendError(result);

		if (onDone != null)
			onDone (result.Result, result);
	}

	/// <summary>
	/// Sends the bare GetOpponent action with no user or game key.
	/// </summary>
	public static void GetOpponent (System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "GetOpponent");
		
		backend.InvokeBackend (param, result => {
			if (onDone != null)
				OnDone(result, onDone);
		});
	}

	/// <summary>
	/// GetOpponents and GetOpponentsOnCommunity share the GetOpponents action and differ only by
	/// the community key; currentOpponents is a caller-formatted string.
	/// </summary>
	public static void GetOpponents (string currentOpponents, int amount, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "GetOpponents");
		param.Add ("currentOpponents", currentOpponents);
		param.Add ("amount", amount.ToString ());
		
		backend.InvokeBackend (param, result => {
			if (onDone != null)
				OnDone(result, onDone);
		});
	}

	public static void GetOpponentsOnCommunity (string currentOpponents, int amount, string community, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "GetOpponents");
		param.Add ("currentOpponents", currentOpponents);
		param.Add ("community", community);
		param.Add ("amount", amount.ToString ());
		
		backend.InvokeBackend (param, result => {
			if (onDone != null)
				OnDone(result, onDone);
		});
	}

	/// <summary>
	/// userId is passed as a string, unlike most calls here that take an int.
	/// </summary>
	public static void OpponentQuit (string userId, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "OpponentQuit");
		param.Add ("userId", userId);
		
		backend.InvokeBackend (param, result => {
			if (onDone != null)
				OnDone(result, onDone);
		});
	}

	/// <summary>
	/// The context enum is sent as its member name under the key context.
	/// </summary>
	public static void GetSkus (string gameName, SkuConsultType context, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "GetSkus");
		param.Add ("gameName", gameName);
		param.Add ("context", context.ToString ());
		
		backend.InvokeBackend (param, result => {
			if (onDone != null)
				OnDone(result, onDone);
		});
	}

	/// <summary>
	/// BuySku without version or payway; the item fields are read from skuItem and each converted
	/// with ToString.
	/// </summary>
	public static void BuySku(string gameName, PaymentWaySkuItem skuItem, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "BuySku");
		param.Add ("gameName", gameName);
		param.Add ("itemId", skuItem.ItemId.ToString ());
		param.Add ("userId", skuItem.UserId.ToString ());
		param.Add ("articleId", skuItem.ArticleId.ToString ());
		param.Add ("amount", skuItem.Amount.ToString ());
		param.Add ("price", skuItem.Price.ToString ());
		param.Add ("currency", skuItem.Currency);
		
		backend.InvokeBackend (param, result => {
			if (onDone != null)
				OnDone(result, onDone);
		});
	}

	/// <summary>
	/// Reads language from LanguageManager.instance and the Store setting from ConfigAsset, so both
	/// singletons must be ready before this call.
	/// </summary>
	public static void GetLastEvents(System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "GetLastEvents");
		param.Add ("language", LanguageManager.instance.CurrentLanguage);
		param.Add ("store", ConfigAsset.Instance.GetValue<string>("Store", null));
		
		backend.InvokeBackend (param, result => {
			if (onDone != null)
				OnDone(result, onDone);
		});
	}
	
	
	/// <summary>
	/// Sends a report with the device, free-form info and release strings exactly as given.
	/// </summary>
	public static void Report(string gameName, string userId, string device, string info, string release, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "Report");
		param.Add ("gameName", gameName);
		param.Add ("userId", userId);
		param.Add ("device", device);
		param.Add ("info", info);
		param.Add ("release", release);
				
		backend.InvokeBackend (param, result => {
			if (onDone != null)
				OnDone(result, onDone);
		});
	}

	/// <summary>
	/// The three SendConfirmationMail methods send the same action and name the account by exactly
	/// one key: email, username or userId.
	/// </summary>
	public static void SendConfirmationMailByMail (string mail, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "SendConfirmationMail");
		param.Add ("email", mail);
				
		backend.InvokeBackend (param, result => {
			if (onDone != null)
				OnDone(result, onDone);
		});
	}

	public static void SendConfirmationMail(string userName, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "SendConfirmationMail");
		param.Add ("username", userName);
				
		backend.InvokeBackend (param, result => {
			if (onDone != null)
				OnDone(result, onDone);
		});
	}
	
	public static void SendConfirmationMail (int userId, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "SendConfirmationMail");
		param.Add ("userId", userId.ToString ());
				
		backend.InvokeBackend (param, result => {
			if (onDone != null)
				OnDone(result, onDone);
		});
	}
	
	/// <summary>
	/// The ConvertUser methods describe the account change through registerFrom and registerTo, and
	/// each pair sends its own set of credentials.
	/// </summary>
	public static void ConvertInnToFb(string userId, string fbAccessToken, long fbAppId, string fbId, string community, System.Action<bool, BackendResponse> onDone = null)
	{
		// userId is already a string, so ToString passes it through.
		var param = new Dictionary<string, string>() {
			{ "action", "ConvertUser" },
			{ "registerFrom", "inn" },
			{ "registerTo", "fb" },
			{ "userId", userId.ToString() },
			{ "fbAccessToken", fbAccessToken },
			{ "fbAppId", fbAppId.ToString() },
			{ "fbId", fbId },
			{ "community", community },

		};

		Backend.instance.InvokeBackend(param, result => {
			if (onDone != null) OnDone(result, onDone);
		});	
	}

	/// <summary>
	/// Going from anonymous to fb also sends username and email next to the fb identity.
	/// </summary>
	public static void ConvertAnonymousToFb(string userId, string userName, string email, string fbAccessToken, long fbAppId, string fbId, string community, System.Action<bool, BackendResponse> onDone = null)
	{
		var param = new Dictionary<string, string>() {
			{ "action", "ConvertUser" },
			{ "registerFrom", "anonymous" },
			{ "registerTo", "fb" },
			{ "userId", userId.ToString() },
			{ "username", userName },
			{ "email", email },
			{ "fbAccessToken", fbAccessToken },
			{ "fbAppId", fbAppId.ToString() },
			{ "fbId", fbId },
			{ "community", community },
		};

		Backend.instance.InvokeBackend(param, result => {
			if (onDone != null) OnDone(result, onDone);
		});	
	}
	
	/// <summary>
	/// Keeps the inn registration type and sends new username, email and password for the same
	/// userId.
	/// </summary>
	public static void ConvertInnToInn(string userId, string username, string email, string password, string community, System.Action<bool, BackendResponse> onDone = null)
	{
		var param = new Dictionary<string, string>() {
			{ "action", "ConvertUser" },
			{ "registerFrom", "inn" },
			{ "registerTo", "inn" },
			{ "userId", userId.ToString() },
			{ "username", username },
			{ "email", email },
			{ "password", password },
			{ "community", community },
		};

		Backend.instance.InvokeBackend(param, result => {
			if (onDone != null) OnDone(result, onDone);
		});	
	}

	/// <summary>
	/// This conversion sends no userId; the account is given only by the fb identity, along with
	/// the new inn credentials.
	/// </summary>
	public static void ConvertFbToInn(string username, string email, string password, string fbAccessToken, long fbAppId, string fbId, string community, System.Action<bool, BackendResponse> onDone = null)
	{
		var param = new Dictionary<string, string>() {
			{ "action", "ConvertUser" },
			{ "registerFrom", "fb" },
			{ "registerTo", "inn" },
			{ "fbAccessToken", fbAccessToken },
			{ "fbAppId", fbAppId.ToString() },
			{ "fbId", fbId },
			{ "username", username },
			{ "email", email },
			{ "password", password },
			{ "community", community },
		};

		Backend.instance.InvokeBackend(param, result => {
			if (onDone != null) OnDone(result, onDone);
		});	
	}
	
	/// <summary>
	/// Base dictionary for the InteractionRequest calls; each caller adds an interactionType key
	/// that selects the kind of interaction. A null gameName is stored as a null value.
	/// </summary>
	private static Dictionary<string, string> RecommendCommon(string userId, string username, string community, string gameName) 
	{
		var ret = new Dictionary<string, string>() {
			{ "action", "InteractionRequest" },
			{ "userId", userId },
			{ "username", username },
			{ "community", community },
			{ "gameName", gameName },
		};
		return ret;
	}
	
	/// <summary>
	/// email goes under recommendationKeys, the same key RecommendFb fills; loc defaults to English
	/// and is sent as language.
	/// </summary>
	public static void RecommendMail(string userId, string username, string community, string email, string gameName = null, string loc = "English", System.Action<bool, BackendResponse> onDone = null)
	{
		var param = RecommendCommon(userId, username, community, gameName);
		param.Add("interactionType", "recommendation_email");
		param.Add("recommendationKeys", email);
		param.Add("language", loc);

		Backend.instance.InvokeBackend(param, result => {
			if (onDone != null) OnDone(result, onDone);
		});			
	}
	
	/// <summary>
	/// The recommendation keys are passed through as one caller-formatted string.
	/// </summary>
	public static void RecommendFb(string userId, string username, string community, string reommendationKeys, string gameName = null, System.Action<bool, BackendResponse> onDone = null)
	{
		var param = RecommendCommon(userId, username, community, gameName);
		param.Add("interactionType", "recommendation_fb");
		param.Add("recommendationKeys", reommendationKeys);
		
		Backend.instance.InvokeBackend(param, result => {
			if (onDone != null) OnDone(result, onDone);
		});		
	}

	/// <summary>
	/// Friendship and FriendshipRemove differ only in interactionType; user2Name is already a
	/// string, and a null user2Name throws NullReferenceException at its ToString call.
	/// </summary>
	public static void Friendship(string userId, string username, string community, int user2Id, string user2Name, string gameName = null, System.Action<bool, BackendResponse> onDone = null)
	{
		var param = RecommendCommon(userId, username, community, gameName);
		param.Add("interactionType", "friendship");
		param.Add("user2Id", user2Id.ToString());
		param.Add("user2Name", user2Name.ToString());
		
		Backend.instance.InvokeBackend(param, result => {
			if (onDone != null) OnDone(result, onDone);
		});
	}

	public static void FriendshipRemove(string userId, string username, string community, int user2Id, string user2Name, string gameName = null, System.Action<bool, BackendResponse> onDone = null)
	{
		var param = RecommendCommon(userId, username, community, gameName);
		param.Add("interactionType", "friendship_remove");
		param.Add("user2Id", user2Id.ToString());
		param.Add("user2Name", user2Name.ToString());
		
		Backend.instance.InvokeBackend(param, result => {
			if (onDone != null) OnDone(result, onDone);
		});
	}
	
	/// <summary>
	/// Wraps OnDone with its own handler that parses the notifications before calling the
	/// three-argument onDone. since 0 and an empty gameName are the defaults and are still sent.
	/// </summary>
	public static void NotificationsGet(int userId, string community, long since = 0, string gameName = "", System.Action<bool, BackendResponse, List<BackendNotification>> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "NotificationsGet");
		param.Add ("userId", userId.ToString());
		param.Add ("community", community);
		param.Add ("since", since.ToString());
		param.Add ("gameName", gameName);
		
		backend.InvokeBackend (param, result => {
			// The inner handler runs after the error event, so onBackendError still fires on
			// failure.
			OnDone(result, (ok, response) => {
				// Starts empty and stays empty on failure, so onDone always receives a non-null
				// list.
				var lst = new List<BackendNotification>();
				if (ok) {
					// On success the response must hold a notifications entry that is an IList;
					// each element is handed to BackendNotification.NewInstance cast as an
					// IDictionary.
					foreach (var dict in (System.Collections.IList)response.Response["notifications"]) {
						var n = BackendNotification.NewInstance(dict as System.Collections.IDictionary);
						// Entries that NewInstance rejects with null are logged as JSON and
						// skipped, so one bad notification does not drop the others.
						if (n != null) {
							lst.Add(n);
						}
						else {
							Logging.LogWarning("Illegal notification: {0}", MiniJSON.JsonEncode(dict));
						}
					}
				}
			
				// The callback is optional; parsing still happens when it is null.
				if (onDone != null) onDone(ok, response, lst);
			});
		});
	}
	
	/// <summary>
	/// Sends the NotificationsGet action with only userId and community, without since or gameName,
	/// and returns the raw response instead of parsed notifications.
	/// </summary>
	public static void CheckRecommendation(int userId, string community, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "NotificationsGet");
		param.Add ("userId", userId.ToString());
		param.Add ("community", community);
		
		backend.InvokeBackend (param, result => {
			OnDone(result, onDone);
		});		
	}

	/// <summary>
	/// response defaults to an empty string and is then still sent.
	/// </summary>
	public static void NotificationNotified(long notificationId, string response = "", System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "NotificationNotified");
		param.Add ("notificationId", notificationId.ToString());
		param.Add ("response", response);
		
		backend.InvokeBackend (param, result => {
			OnDone(result, onDone);
		});		
	}

	/// <summary>
	/// Answers an interaction by its id; interactionResponse is free text and gameName defaults to
	/// an empty string that is still sent.
	/// </summary>
	public static void InteractionUpdate(long interactionId, string interactionResponse, 
	                                     string community, string gameName = "", System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "InteractionUpdate");
		param.Add ("interactionId", interactionId.ToString());
		param.Add ("interactionResponse", interactionResponse);
		param.Add ("community", community);
		param.Add ("gameName", gameName);
				
		backend.InvokeBackend (param, result => {
			OnDone(result, onDone);
		});		
	}

	/// <summary>
	/// Reads one team by its numeric id.
	/// </summary>
	public static void TeamGetInfo(int teamId, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "TeamGetInfo");
		param.Add ("teamId", teamId.ToString());
				
		backend.InvokeBackend (param, result => {
			OnDone(result, onDone);
		});		
	}

	/// <summary>
	/// Both filters default to empty strings and are always sent.
	/// </summary>
	public static void TeamGetTeams(string gameName="", string community="", System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "TeamGetTeams");
		param.Add ("gameName", gameName);
		param.Add ("community", community);

		
		backend.InvokeBackend (param, result => {
			OnDone(result, onDone);
		});		
	}
	
	/// <summary>
	/// Updates a single team property: its name goes under properties and its value under
	/// propertiesValues.
	/// </summary>
	public static void TeamUpdate(int teamId, string property, string propertyValue, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "TeamUpdate");
		param.Add ("teamId", teamId.ToString());
		param.Add ("properties", property);
		param.Add ("propertiesValues", propertyValue);
				
		backend.InvokeBackend (param, result => {
			OnDone(result, onDone);
		});		
	}

	/// <summary>
	/// Deletes the team given by teamId; no user key is sent.
	/// </summary>
	public static void TeamDelete(int teamId, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "TeamDelete");
		param.Add ("teamId", teamId.ToString());
				
		backend.InvokeBackend (param, result => {
			OnDone(result, onDone);
		});		
	}

	/// <summary>
	/// TeamJoin and TeamLeave send the same userId and teamId pair and differ only in the action.
	/// </summary>
	public static void TeamJoin(int userId, int teamId, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "TeamJoin");
		param.Add ("userId", userId.ToString());
		param.Add ("teamId", teamId.ToString());
				
		backend.InvokeBackend (param, result => {
			OnDone(result, onDone);
		});		
	}

	public static void TeamLeave(int userId, int teamId, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "TeamLeave");
		param.Add ("userId", userId.ToString());
		param.Add ("teamId", teamId.ToString());
				
		backend.InvokeBackend (param, result => {
			OnDone(result, onDone);
		});		
	}

	/// <summary>
	/// Lists the teams of userId.
	/// </summary>
	public static void TeamGetMyTeams(int userId, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "TeamGetMyTeams");
		param.Add ("userId", userId.ToString());
				
		backend.InvokeBackend (param, result => {
			OnDone(result, onDone);
		});		
	}

	/// <summary>
	/// Team join requests are InteractionRequest calls built on RecommendCommon; teamId is taken as
	/// a string here, unlike the int ids of the direct team calls.
	/// </summary>
	public static void TeamJoinRequest(string userId, string username, string teamId, 
	                                    string teamName, string community, string gameName, System.Action<bool, BackendResponse> onDone = null)
	{
		var param = RecommendCommon(userId, username, community, gameName);
		param.Add("interactionType", "teamjoinrequest");
		param.Add("teamId", teamId);
		param.Add("teamName", teamName);
		
		Backend.instance.InvokeBackend(param, result => {
			if (onDone != null) OnDone(result, onDone);
		});
	}

	/// <summary>
	/// The invitation also names the invited user as user2Id and user2Name.
	/// </summary>
	public static void TeamJoinInvitation(string userId, string username, string teamId, 
	                                      string teamName, int user2Id, string user2Name, string community, string gameName = null, 
	                                      System.Action<bool, BackendResponse> onDone = null)
	{
		var param = RecommendCommon(userId, username, community, gameName);
		param.Add("interactionType", "teamjoininvitation");
		param.Add("teamId", teamId);
		param.Add("teamName", teamName);
		param.Add("user2Id", user2Id.ToString());
		param.Add("user2Name", user2Name);
		
		Backend.instance.InvokeBackend(param, result => {
			if (onDone != null) OnDone(result, onDone);
		});
	}

	/// <summary>
	/// fromPos and toPos are sent under the keys from and to, and period is a caller-formatted
	/// string.
	/// </summary>
	public static void GetRanking(string gameName, string period, int fromPos, int toPos, string deviceId, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "GetRanking");
		param.Add ("gameName", gameName);
		param.Add ("period", period);
		param.Add ("from", fromPos.ToString());
		param.Add ("to", toPos.ToString());
		param.Add ("deviceId", deviceId);
				
		backend.InvokeBackend (param, result => {
			OnDone(result, onDone);
		});		
	}

	/// <summary>
	/// Asks for the position of one user in the ranking for the given period.
	/// </summary>
	public static void GetUserRanking(string gameName, string period, string userId, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "GetUserRanking");
		param.Add ("gameName", gameName);
		param.Add ("period", period);
		param.Add ("userId", userId);
				
		backend.InvokeBackend (param, result => {
			OnDone(result, onDone);
		});		
	}

	/// <summary>
	/// caseSensitive goes under casesensitive as True or False; the paged overload below adds from
	/// and to.
	/// </summary>
	public static void FindUsers(string userName, bool caseSensitive, string community, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "FindUsers");
		param.Add ("community", community);
		param.Add ("username", userName);
		param.Add ("casesensitive", caseSensitive.ToString());
				
		backend.InvokeBackend (param, result => {
			OnDone(result, onDone);
		});		
	}

	/// <summary>
	/// Same search with a from-to range sent as decimal text.
	/// </summary>
	public static void FindUsers(string userName, bool caseSensitive, string community, int from, int to, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "FindUsers");
		param.Add ("community", community);
		param.Add ("username", userName);
		param.Add ("casesensitive", caseSensitive.ToString());
		param.Add ("from", from.ToString());
		param.Add ("to", to.ToString());

		backend.InvokeBackend (param, result => {
			OnDone(result, onDone);
		});		
	}

	/// <summary>
	/// The two EventGetCompetitions overloads differ only by the optional gameName key; situation
	/// goes out as its enum member name.
	/// </summary>
	public static void EventGetCompetitions(CompetitionSituation situation, string community, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "EventGetCompetitions");
		param.Add ("situation", situation.ToString());
		param.Add ("community", community);
				
		backend.InvokeBackend (param, result => {
			OnDone(result, onDone);
		});		
	}

	public static void EventGetCompetitions(CompetitionSituation situation, string gameName, string community, System.Action<bool, BackendResponse> onDone = null)
	{
		Backend backend = Backend.instance;
		var param = new Dictionary<string, string> ();
		param.Add ("action", "EventGetCompetitions");
		param.Add ("situation", situation.ToString());
		param.Add ("gameName", gameName);
		param.Add ("community", community);
				
		backend.InvokeBackend (param, result => {
			OnDone(result, onDone);
		});		
	}
}
