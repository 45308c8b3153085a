/*
 * Builds and shows the game's canned message popups. Each Show method has the shared menu
 * controller open the "MessagePopup" popup, takes its MessagePopupBehaviour, and passes either a
 * prebuilt MessagePopupConfig or loose arguments, plus an optional callback that receives the
 * button the user pressed. Configs are dictionaries keyed by "id", "text", "accept", "cancel" and
 * extra flags; most are built once and reused by every call. Several callbacks chain to another
 * popup or screen on Accept. MessagePopupTask pairs a callback with a parameter dictionary so both
 * run together once an action is known.
 */
using System;
using System.Collections.Generic;
using CyteTec.Concurrent;
using UnityEngine;

public abstract class MessagePopupPredefined
{
	/// <summary>
	/// Private text keys; only ShowWhenNoToros and ShowLimitedFriends pass them.
	/// </summary>
	private const string MESSAGE_NO_TOROS = "no_toros";
	private const string LIMITED_FRIENDS = "limited_friends";
	
	/// <summary>
	/// Public text identifiers that callers outside the class can also pass as a popup's text.
	/// </summary>
	public const string MESSAGE_BAD_WORDS = "bad_words_message";
	public const string MESSAGE_NO_POINTS = "no_points";
	public const string MESSAGE_UNLOCK_SKIN = "unlock_skin_message";
	public const string MESSAGE_NEED_CONNECTION = "message_need_connection";
	public const string MESSAGE_CONNECTION_TRIAL = "reconnection_trial";
    public const string MESSAGE_TECHNICAL_PROBLEMS = "technical_problems";
	public const string MESSAGE_JOIN_REMINDER = "text_join_reminder";
	public const string MESSAGE_JOIN_REQUIRED = "text_join_required";
	public const string MESSAGE_NO_USER_FOUND = "text_no_user_found";	
	public const string MESSAGE_LEAVES_GAME = "quit_game";
	
	
    /// <summary>
    /// Shared config objects; each Show call reuses the same instance, so a change to one would
    /// carry into every later popup of that kind.
    /// </summary>
    static MessagePopupConfig MESSAGECONFIG_NOUSER_FOUND;
	/// <summary>
	/// Built by the field initializer, which runs before the static constructor body; it offers
	/// only a cancel button.
	/// </summary>
	private static readonly MessagePopupConfig MESSAGECONFIG_NEED_CONNECTION = new MessagePopupConfig(new Dictionary<string, object>() { { "id", "worker" }, { "text", MESSAGE_NEED_CONNECTION }, { "cancel", "button_cancel" } });
    private static readonly MessagePopupConfig MESSAGECONFIG_CONNECTION_TRIAL;
	static MessagePopupConfig MESSAGECONFIG_JOIN_REQUIRED_NO_EXIT;
	static MessagePopupConfig MESSAGECONFIG_JOIN_REQUIRED;
	static MessagePopupConfig MESSAGECONFIG_JOIN_REMINDER;
	
	static MessagePopupConfig MESSAGECONFIG_WARNING_LOGOUT;
	static MessagePopupConfig MESSAGECONFIG_LEAVES_GAME;
	
	/// <summary>
	/// Runs once, before the first use of the class, so every config is ready before any Show
	/// method reads it.
	/// </summary>
	static MessagePopupPredefined() {
		MESSAGECONFIG_NOUSER_FOUND = new MessagePopupConfig(new Dictionary<string, object>() { { "id", "crying" }, { "text", MESSAGE_NO_USER_FOUND }, { "accept", "Cerrar" } });		
		// Waiting-style popup: cancel only, with the sand-clock icon set to rotate.
		MESSAGECONFIG_CONNECTION_TRIAL = new MessagePopupConfig(new Dictionary<string, object>() { { "id", "crying" }, { "text", MESSAGE_CONNECTION_TRIAL }, { "cancel", "button_cancel" } , { "unlokedicon", "SandClock-04" }, {"rotateIcon", true } });
		// Same text as MESSAGECONFIG_JOIN_REQUIRED, but with "enableQuit" set to false and
		// "button_cancel" as the cancel label.
		MESSAGECONFIG_JOIN_REQUIRED_NO_EXIT = new MessagePopupConfig(new Dictionary<string, object>() { { "id", "crying" }, { "enableQuit", false } , { "text", MESSAGE_JOIN_REQUIRED }, { "cancel", "button_cancel" }, { "accept", "accept_join_reminder" } });
		MESSAGECONFIG_JOIN_REQUIRED = new MessagePopupConfig(new Dictionary<string, object>() { { "id", "crying" }, { "text", MESSAGE_JOIN_REQUIRED }, { "accept", "accept_join_reminder" }, { "cancel", "no_thanks" } });
		MESSAGECONFIG_JOIN_REMINDER = new MessagePopupConfig(new Dictionary<string, object>() { { "id", "crying" }, { "text", MESSAGE_JOIN_REMINDER }, { "accept", "accept_join_reminder" }, { "cancel", "no_thanks" } });
		
		MESSAGECONFIG_WARNING_LOGOUT = new MessagePopupConfig(new Dictionary<string, object>() {{ "id", "crying" }, { "text", "warning_logout" }, { "cancel", "button_cancel" }, { "accept", "warning_logout_accept" }});
		MESSAGECONFIG_LEAVES_GAME = new MessagePopupConfig(new Dictionary<string, object>() {{ "id", "crying" }, { "text", MESSAGE_LEAVES_GAME }, { "cancel", "button_cancel" }, { "accept", "button_accept" }});
	}

	/// <summary>
	/// Only Accept does anything further, opening the VIP popup; any other action just lets the
	/// popup close.
	/// </summary>
	public static void ShowLimitedFriends(){
		GameObject messagepopup = PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("MessagePopup");
		// "VIP" sits in the argument slot where ShowNoPoints passes its "Cerrar" label.
		messagepopup.GetComponent<MessagePopupBehaviour>().Show("crying", LIMITED_FRIENDS, delegate(MessagePopupActions action) {
			if (action == MessagePopupActions.Accept){
				PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("VipPopup");
			}
		}, "VIP", null, null, null, true, false);
	}
	
	/// <summary>
	/// Accept leads on to the coin shop popup.
	/// </summary>
	public static void ShowWhenNoToros() {
		GameObject messagepopup = PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("MessagePopup");
		messagepopup.GetComponent<MessagePopupBehaviour>().Show("crying", MESSAGE_NO_TOROS, delegate(MessagePopupActions action) {
				if (action == MessagePopupActions.Accept)
                {
                    PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("ShopCoinsMenu");
                }
        	}, "IR A TIENDA", null, null, null, true, false);
	}
	
	/// <summary>
	/// The caller's message is shown only in a debug build; otherwise, or when it is null, the
	/// generic technical-problems text replaces it. Example: ShowError("timeout") shows "timeout"
	/// in a debug build and "technical_problems" in a release build.
	/// </summary>
	public static void ShowError(string message = null, string stacktracke = null) {
        if (message == null || !Debug.isDebugBuild)
        {
            message = MESSAGE_TECHNICAL_PROBLEMS;
        }
	    GameObject messagepopup = PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("MessagePopup");
		// Uses ShowTask rather than Show, and passes the stack trace whether or not the message
		// was replaced.
		messagepopup.GetComponent<MessagePopupBehaviour>().ShowTask("worker", message, null, "Cerrar", null, null, stacktracke, true);
	}
	
	public static void ShowNoPoints() {
		GameObject messagepopup = PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("MessagePopup");
		messagepopup.GetComponent<MessagePopupBehaviour>().Show("crying", MESSAGE_NO_POINTS, null, "Cerrar", null, null, null,true,false);
	}
	
	public static void ShowNeedConnection(Action<MessagePopupActions> onHide = null) {
		GameObject messagepopup = PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("MessagePopup");
		messagepopup.GetComponent<MessagePopupBehaviour>().Show(MESSAGECONFIG_NEED_CONNECTION, onHide);
	}
	
    /// <summary>
    /// Returns the popup GameObject so the caller keeps a handle on the waiting popup it opened.
    /// </summary>
    public static GameObject ShowConnectionTrial(Action<MessagePopupActions> onHide = null)
    {
        GameObject messagepopup = PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("MessagePopup");
        messagepopup.GetComponent<MessagePopupBehaviour>().Show(MESSAGECONFIG_CONNECTION_TRIAL, onHide);
        return messagepopup;
	}
	
	/// <summary>
	/// Looks the skin up by its prog id and uses the sprite stored on it as the popup's unlocked
	/// icon. When the lookup yields null, only a warning is logged and no popup opens.
	/// </summary>
	public static void ShowTaskUnlockSkin(string skinProgId) {
		BackendGameObjectInfo go;
        if ((go = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects[skinProgId]) != null)
        {
            // A fresh config built from a null dictionary and filled through properties, since the
            // icon differs per skin.
            MessagePopupConfig config = new MessagePopupConfig(null);
			config.Text = MESSAGE_UNLOCK_SKIN;
			config.Accept = "Aceptar";
			config.Unlokedicon = go["sprite"] as string; 
			GameObject messagepopup = PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("MessagePopup");
			messagepopup.GetComponent<MessagePopupBehaviour>().ShowTask(config, null);
        }
        else
        {
            Logging.LogWarning(string.Format("Skin unlocked not found: progId={0}", skinProgId));
        }
	}

    public static void ShowJoin(bool isRequired = false)
    {
        // Both choices send Accept to the account-creation screen; they differ only in text and
        // buttons.
        MessagePopupConfig config = isRequired ? MESSAGECONFIG_JOIN_REQUIRED : MESSAGECONFIG_JOIN_REMINDER;
        GameObject messagepopup = PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("MessagePopup");
        messagepopup.GetComponent<MessagePopupBehaviour>().Show(config, delegate(MessagePopupActions action)
        {
            if (action == MessagePopupActions.Accept)
            {
                PerpetuousObjectBehaviour.Instance.MenuController.GoToScreen("./MenuCreateAccount");
            }
        });
    }

	/// <summary>
	/// Always uses the no-exit config; Cancel explicitly hides the popup through the menu
	/// controller, using the GameObject captured by the callback.
	/// </summary>
	public static void ShowJoinAtJoinTeam(bool isRequired = false)
	{
		MessagePopupConfig config = MESSAGECONFIG_JOIN_REQUIRED_NO_EXIT;
		GameObject messagepopup = PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("MessagePopup");
		messagepopup.GetComponent<MessagePopupBehaviour>().Show(config, delegate(MessagePopupActions action)
		{
			if (action == MessagePopupActions.Accept)
			{
				PerpetuousObjectBehaviour.Instance.MenuController.GoToScreen("./MenuCreateAccount");
			}
			if (action == MessagePopupActions.Cancel)
			{
				PerpetuousObjectBehaviour.Instance.MenuController.Hide(messagepopup,MenuShownAs.Popup);
			}
		});
	}

    /// <summary>
    /// Like ShowJoinAtJoinTeam, except that Cancel leaves for the main menu instead of hiding the
    /// popup.
    /// </summary>
    public static void ShowJoinInCreateTeam(bool isRequired = false)
    {
        MessagePopupConfig config = MESSAGECONFIG_JOIN_REQUIRED_NO_EXIT;
        GameObject messagepopup = PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("MessagePopup");
        messagepopup.GetComponent<MessagePopupBehaviour>().Show(config, delegate(MessagePopupActions action)
        {
            if (action == MessagePopupActions.Accept)
            {
                PerpetuousObjectBehaviour.Instance.MenuController.GoToScreen("./MenuCreateAccount");
            }
            if (action == MessagePopupActions.Cancel)
            {
                PerpetuousObjectBehaviour.Instance.MenuController.GoToScreen("./MainMenu");
            }
        });
    }

	/// <summary>
	/// The caller's onHide receives the chosen action and decides what Accept does.
	/// </summary>
	public static void ShowWarningLogout(Action<MessagePopupActions> onHide) {
		GameObject messagepopup = PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("MessagePopup");
		messagepopup.GetComponent<MessagePopupBehaviour>().Show(MESSAGECONFIG_WARNING_LOGOUT, onHide);
	}

    public static void ShowNoUserFound(Action<MessagePopupActions> onHide = null)
    {
        GameObject messagepopup = PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("MessagePopup");
        messagepopup.GetComponent<MessagePopupBehaviour>().Show(MESSAGECONFIG_NOUSER_FOUND, onHide);
    }
    /// <summary>
    /// The caller's onHide receives the action and handles Accept or Cancel.
    /// </summary>
    public static void ShowQuitGameplay(Action<MessagePopupActions> onHide)
    {
        GameObject messagepopup = PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("MessagePopup");
		messagepopup.GetComponent<MessagePopupBehaviour>().Show(MESSAGECONFIG_LEAVES_GAME, onHide);
    }
}

/// <summary>
/// Holds one callback together with its parameters so the callback can be run later with just the
/// popup action.
/// </summary>
public class MessagePopupTask
{
    public MessagePopupTask(Action<MessagePopupActions, Dictionary<string, object>> workToBeDone = null, Dictionary<string, object> parameters = null)
    {
        this.Action = workToBeDone;

        // Falls back to an empty dictionary, so DoWork never hands the callback null parameters.
        this.Parameters = (parameters != null) ? parameters : new Dictionary<string, object>();
    }

	public Action<MessagePopupActions, Dictionary<string, object>> Action { get; private set; }

	public Dictionary<string, object> Parameters { get; private set; }

    /// <summary>
    /// Does nothing when no callback was given.
    /// </summary>
    public void DoWork(MessagePopupActions popupAction)
    {
        if (Action != null) Action(popupAction, Parameters);
    }
}
