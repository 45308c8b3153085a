/*
 * Runs the pre-game waiting screen: four seat boxes in a grid fill with human players or bots as
 * server extension responses arrive, and a start button becomes usable once more than one gamer is
 * seated. Enabling the screen subscribes to the SFS client's extension, user-enters and user-exits
 * events, rebuilds the boxes and asks the server for the state of each box; OnDisable detaches the
 * same handlers. Replies reach OnExtensionResponse and fill boxes by their creation id.
 * totalGamersWaiting counts seated humans and bots and drives the start button, while
 * GameplayOnlineBehaviour keeps its own count of human users, raised and lowered alongside it. Box
 * clicks ask the server to add or remove bots, and the server's startGame reply moves on to play.
 */
using UnityEngine;

using System.Collections.Generic;


using Sfs2X.Entities.Data;
using ANE.Native;
using CyteTec.Localization;
using CyteTec.Serials;

public class WaitMenuBehaviour : MonoBehaviour
{
	private const string USERNAME = "FULANITONITO";

	/// <summary>
	/// Holds the first instance to wake; any later copy destroys its own game object in Awake.
	/// </summary>
	private static WaitMenuBehaviour _instance;

	public static WaitMenuBehaviour instance {
		get {
			return _instance;
		}
	}

    private static string PATH_GRID = "ForegroundPanel/PlayerPanel/PlayersGrid";
    public UIGrid  playerGrid;

    public GameObject startButton;
    public GameObject backButton;

    /// <summary>
    /// Seated humans plus bots; above 1 the start button's click message is enabled.
    /// </summary>
    private int totalGamersWaiting;
    private UIButton quitButton;
    /// <summary>
    /// Comma-wrapped names of seated bots, sent with every bot request; e.g. after bots named A and
    /// B it holds ",A,,B,".
    /// </summary>
    private string currentOpponents = string.Empty;
    /// <summary>
    /// The four seat boxes in grid order; the list index equals each box's CreationId because
    /// CreateWaitMenuUsers builds them with ids 0 to 3.
    /// </summary>
    private List<WaitMenuUserBehaviour> users = new List<WaitMenuUserBehaviour>();

	#region [SFS HANDLERS]
	private static SFS sfsClient {
		get {
			return PerpetuousObjectBehaviour.Instance.SFSClient.SfsClient;
		}
	}
	#endregion


    void Awake()
    {
		if (_instance == null) {
			_instance = this;
		} else {
			Destroy(gameObject);
		}
    }
    
    /// <summary>
    /// Zeroes the count and disables start before the boxes are rebuilt, so the server's replies
    /// recount from zero.
    /// </summary>
    void InitWaitingMenu()
    {
        totalGamersWaiting = 0;
        CheckEnableStartButton();
        CreateWaitMenuUsers();
    }
    
    void OnEnable()
    {
        // Both buttons are required; a missing reference fails here at enable time instead of
        // later, when input is toggled.
        if (null == startButton)
        {
            throw new System.Exception("WaitMenuBehaviour - startButton GameObject is null");
        }

        if (null == backButton)
        {
            throw new System.Exception("WaitMenuBehaviour - backButton GameObject is null");
        }

		// Handlers are attached before CheckPlayersInRoom sends its box queries, so the replies
		// have a listener.
		GameplayOnlineBehaviour.sfsClient.onExtensionResponse +=  OnExtensionResponse;
		GameplayOnlineBehaviour.sfsClient.onUserEntersRoom +=  HandleSFS_onUserEntersRoom;
		GameplayOnlineBehaviour.sfsClient.onUserExitsRoom +=  HandleSFS_onUserExitRoom;

        InitWaitingMenu();
        CheckPlayersInRoom();
    }
    
    void OnDisable()
    {
		GameplayOnlineBehaviour.sfsClient.onExtensionResponse -=  OnExtensionResponse;
		GameplayOnlineBehaviour.sfsClient.onUserEntersRoom -=  HandleSFS_onUserEntersRoom;
		GameplayOnlineBehaviour.sfsClient.onUserExitsRoom -=  HandleSFS_onUserExitRoom;
    }
    
    //SFS Events

	void OnExtensionResponse(object sender, SFSArgs a)
    {
		// Dispatches on the command name and ignores unknown commands; "getBot" hands the whole
		// args back to SendBot, and "playersList" locks input before forwarding to
		// PlayMenuBehaviour.
		string cmd = a.args["cmd"] as string;
		switch (cmd)
        {
            case "botReceived":
                BotReceived(a);
                break;
            case "startGame":
                StartGame(a);
                break;
            case "botRemoved":
                BotRemoved(a);
                break;
            case "getBot":
				GameplayOnlineBehaviour.instance.sfsCallExtension.SendBot(a);
                break;
            case "boxWaitingInfoById":
                BoxWaitingInfoReceived(a);
                break;
            case "playersList":
                DisabledWaitingPopup();
                PlayMenuBehaviour.instance.PlayersListReceived(a);
                break;
            case "disableWaitingPopup":
                DisabledWaitingPopup();
                break;
            case "impossiblePlayThisGame":
                DisabledWaitingPopup();
                GameplayOnlineBehaviour.instance.ShowMessagePopupImpossiblePlayThisGame();
                break;
        }
    }

	void HandleSFS_onUserEntersRoom (object sender, SFSArgs a)
	{
		try {
			// Re-queries all four boxes rather than reading the entering user, so the boxes are
			// refreshed from the server's view.
			CheckPlayersInRoom();
		} catch (System.Exception e) {
			Logging.LogError("WaitMenuBehaviour - HandleSFS_onUserEntersRoom " + e.ToString());
		}
	}

	void BotReceived(SFSArgs a)
    {
        try {
			SFSObject dataReceived = a.args["params"] as SFSObject;
			// Bots have no SFSUser, so null is passed and the bot branch reads name and avatar
			// from the params.
			GetValuesNewUser(dataReceived, null, true);
		} catch (System.Exception e) {
			Logging.LogError("WaitMenuBehaviour - BotReceived " + e.ToString());
		}
    }

	void BoxWaitingInfoReceived(SFSArgs a)
    {
		SFSObject dataReceived = a.args["params"] as SFSObject;
        // An empty params object means the box is unoccupied, and nothing changes.
        if (dataReceived.Size() != 0)
        {
            Sfs2X.Entities.SFSUser user = null;
			bool isBot = AccesorSFSObject.GetValueBool(dataReceived, "isBot");
            if(!isBot)
            {
				int idUserSFS = AccesorSFSObject.GetValueInt(dataReceived, "id");
				// Humans are matched by SFS user id in the current room; if none matches, user
				// stays null and is still passed on.
				foreach (Sfs2X.Entities.SFSUser userInRoom in GameplayOnlineBehaviour.sfsClient.room.UserList)
                {
                    if(userInRoom.Id == idUserSFS)
                    {
                        user = userInRoom;
                        break;
                    }
                }
            }
			GetValuesNewUser(dataReceived, user, isBot);
        }


    }

	void GetValuesNewUser(SFSObject obj, Sfs2X.Entities.SFSUser user, bool isBot = false)
	{
		try {
			// Each room entry re-queries every box, so an occupied box can be reported again; e.g.
			// with two gamers seated, a third entering gets three answers, and only the new box
			// adds to the counts.
			int idBoxWaiting = AccesorSFSObject.GetValueInt(obj, "idBoxWaiting");
			WaitMenuUserBehaviour waitUser = GetWaitMenuUserByCreationId(idBoxWaiting);
			bool counted = null != waitUser && !waitUser.IsFree; // box asked again: its gamer is counted already
			if (isBot)
			{
				// Bots are recorded in currentOpponents, but unlike humans they never raise
				// GameplayOnlineBehaviour's user count.
				AddOpponentsBots(obj);
				NewBotUser(obj, waitUser);
			} else {
				if (!counted)
					GameplayOnlineBehaviour.instance.IncrementNumUsers();
				NewUser(user, waitUser);
			}
			if (!counted)
				IncrementTotalGamersInWaiting();
		} catch (System.Exception e) {
			Logging.LogError("WaitMenuBehaviour - GetValuesNewUser " + e.ToString());
		}
	}

	void AddOpponentsBots(SFSObject obj)
	{
		string username = AccesorSFSObject.GetValueString(obj, "userName");
		if (!string.IsNullOrEmpty(username)) {
			currentOpponents += "," + username + ",";
		}
	}

    void BotRemoved(SFSArgs a)
    {
        try
        {
        	SFSObject dataReceived = a.args["params"] as Sfs2X.Entities.Data.SFSObject;
			RemoveBot(dataReceived);
        }
        catch(System.Exception e)
        {
            Logging.LogError("BotRemoved - " + e.ToString());
        }
    }

    void HandleSFS_onUserExitRoom (object sender, SFSArgs e)
    {
        try
        {
            Sfs2X.Entities.SFSUser user = e.args["user"] as Sfs2X.Entities.SFSUser;
            Sfs2X.Entities.SFSRoom room = e.args["room"] as Sfs2X.Entities.SFSRoom;

            string roomname = room.Name;

            // Exits from the room named by InitialRoomInspector are ignored; any other exit frees
            // the leaving user's box.
            if (!room.Name.Equals(GameplayOnlineBehaviour.sfsClient.InitialRoomInspector))
            {
                RemoveUser(user.Id);
					
            }
        }
        catch(System.Exception ex)
        {
            Logging.LogError("HandleSFS_onUserExitRoom - " + ex.ToString());
        }

    }


    private void RemoveUser(int idUserSFS)
    {
		// Lowers the human count first, then finds the box holding that SFS user id.
		GameplayOnlineBehaviour.instance.DecrementNumUsers();
        WaitMenuUserBehaviour waitUserFounded = GetWaitMenuUserById(idUserSFS);
        RemoveGamer(waitUserFounded);
    }

	/// <summary>
	/// Destroys the old boxes, lowering the human count for each one that held an SFS user so it
	/// balances the increments made when they were filled, then builds four fresh free boxes.
	/// </summary>
	void CreateWaitMenuUsers()
	{
		//limpiamos los usuarios
		for (int i = 0; i < users.Count; i++) {
			if (null != users[i].SfsUser)
				GameplayOnlineBehaviour.instance.DecrementNumUsers();
			GameObject.Destroy(users[i].gameObject);
		}
		users.Clear();

		int next = 0;
		for (int i = 0; i < 4; i++) {

			WaitMenuUserBehaviour user = WaitMenuUserBehaviour.NewInstance(i);
			users.Add( user );

			// Assigning parent keeps the world transform, so local position and scale are reset to
			// let the grid lay the box out.
			user.transform.parent = playerGrid.transform;

			user.transform.localPosition = Vector3.zero;
			user.transform.localScale = Vector3.one;

			// Click messages from each box are delivered to this object.
			user.GetComponent<UIButtonMessage>().target = gameObject;
		}
        
        playerGrid.repositionNow = true;
	}
	

    void CheckPlayersInRoom()
    {
		for (int i = 0; i < 4; i++) {
			GameplayOnlineBehaviour.instance.sfsCallExtension.CheckBoxWaiting(i);
		}
	}

	WaitMenuUserBehaviour GetFirstFreeWaitUser()
    {
        WaitMenuUserBehaviour waitUserFounded = null;
        bool founded = false;
		// Scans from the last box to the first and keeps overwriting, so the free box with the
		// lowest index wins; returns null when all boxes are occupied.
		for (int i = users.Count - 1; i >= 0 && !founded; --i)
        {
			if (users[i].IsFree)
            {
				waitUserFounded = users[i];
			}
		}
        return waitUserFounded;
    }

    WaitMenuUserBehaviour GetWaitMenuUserByOrder(int order)
    {
        WaitMenuUserBehaviour waitUserFounded = null;
        for (int i = 0; i < users.Count; i++)
        {
            // Returns users[order] when order is 0 to Count-1, otherwise null.
            if (i == order)
            {
                waitUserFounded = users[i];
                break;
            }
        }
        return waitUserFounded;
    }

    WaitMenuUserBehaviour GetWaitMenuUserById(int id)
    {
        WaitMenuUserBehaviour waitUserFounded = null;
        for (int i = 0; i < users.Count; i++)
        {
			// Bot boxes and free boxes have no SfsUser and never match.
			if (null != users[i].SfsUser && users[i].SfsUser.Id == id)
            {
                waitUserFounded = users[i];
                break;
            }
        }
        return waitUserFounded;
    }

	WaitMenuUserBehaviour GetWaitMenuUserByCreationId(int id)
	{
		WaitMenuUserBehaviour waitUserFounded = null;
		for (int i = 0; i < users.Count; i++)
		{
			if (users[i].CreationId == id)
			{
				waitUserFounded = users[i];
				break;
			}
		}
		return waitUserFounded;
	}

	void CheckEnableStartButton()
	{
        // e.g. one seated gamer leaves start disabled, and a second enables it.
        bool enable = totalGamersWaiting > 1;
		startButton.GetComponent<UIButtonMessage>().enabled = enable;
	}

    void StartGame(SFSArgs a)
    {
		GameplayOnlineBehaviour.instance.GoToPlay();
    }


    /// <summary>
    /// Handles a click on a box: an occupied bot box asks the server to remove that bot, an
    /// occupied human box does nothing, and a free box requests a bot for its CreationId, passing
    /// the names already seated.
    /// </summary>
    void GetBotManually(object sender)
    {
        GameObject go = sender as GameObject;
        WaitMenuUserBehaviour waitUser = go.GetComponent<WaitMenuUserBehaviour>();

        if(!waitUser.IsFree)
        {
            if (waitUser.IsBot)
            {
                GameplayOnlineBehaviour.instance.sfsCallExtension.SendRemoveBot(waitUser);
            }
        }
        else
        {
			GameplayOnlineBehaviour.instance.sfsCallExtension.SendBot(currentOpponents, waitUser.CreationId, string.Empty);
        }
    }
    
    void RemoveBot(SFSObject obj)
    {
        int idBoxWaiting = AccesorSFSObject.GetValueInt(obj, "idBoxWaiting");
		string nameBot = AccesorSFSObject.GetValueString(obj, "nameBot");
		// Looks up by list index, which matches CreationId; only bot boxes are cleared, so a
		// removal reply can never free a human's box.
		WaitMenuUserBehaviour waitUserFound = GetWaitMenuUserByOrder(idBoxWaiting);
        if(null != waitUserFound && waitUserFound.IsBot == true){
            RemoveGamer(waitUserFound);
        }
    }
    
    void RemoveGamer(WaitMenuUserBehaviour waitUserToRemove)
    {
		// Clears the box first, then lowers the count, which re-evaluates the start button.
		waitUserToRemove.Clean();
        DecrementTotalGamersInWaiting();
    }

    void NewBotUser(SFSObject obj, WaitMenuUserBehaviour waitUser)
    {
        if (null != waitUser)
        {
            waitUser.NewBotUser(obj);
        }
    }
    
    void NewUser(Sfs2X.Entities.SFSUser user, WaitMenuUserBehaviour waitUser)
    {
        if (null != waitUser)
        {
            waitUser.NewUser(user);
        }
    }
    
    void IncrementTotalGamersInWaiting()
    {
        totalGamersWaiting++;
		CheckEnableStartButton();
    }

    void DecrementTotalGamersInWaiting()             
    {
        totalGamersWaiting--;
		CheckEnableStartButton();
    }

    void SetQuitButton(bool set)
    {
        backButton.collider.enabled = set;
    }

    void SetStartButton(bool set)
    {
        startButton.collider.enabled = set;
    }

    void SetBoxsWaiting(bool enable)
    {
        // Turns every grid child's collider on or off, so box clicks are blocked or allowed.
        for (int i = 0; i < playerGrid.transform.childCount; i++)
        {
            playerGrid.transform.GetChild(i).transform.collider.enabled = enable;   
        }
    }

    /// <summary>
    /// Blocks box, back and start input; several server responses above call this.
    /// </summary>
    public void DisabledWaitingPopup()
    {
        SetBoxsWaiting(false);
        SetQuitButton(false);
        SetStartButton(false);
    }
    
    public void EnableWaitingPopup()
    {
        SetBoxsWaiting(true);
        SetQuitButton(true);
        SetStartButton(true);
    }
    
    void StartButon()
    {
		bool showMessage = totalGamersWaiting > 1;
        // Needs at least two gamers, the same threshold CheckEnableStartButton uses; input is
        // locked before the request, and the server's startGame reply then calls GoToPlay.
        if (totalGamersWaiting > 1)
        {
            DisabledWaitingPopup();
			GameplayOnlineBehaviour.instance.sfsCallExtension.SendStartGame();
		} else {
        }
    }
    


    void Hide()
    {
        // Leaves for the main menu screen.
        PerpetuousObjectBehaviour.Instance.MenuController.GoToScreen("MainMenu");
    }
	
}
