/*
 * Runs one online domino match over the Sfs2X-based client. Start reads the room's settings, shows
 * the waiting panel and marks the user ready. Pressing play charges the room price through the
 * backend before the play panel opens. At game end, experience is multiplied and added to the
 * account. The end-game rewards request waits until the account's points-updated callback arrives,
 * and achievements are checked after it. Connection state changes drive a reconnect path that
 * rejoins the lobby and then the stored game room, with popups on failure. Event subscriptions are
 * made in OnEnable and released in OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;
using CyteTec.Localization;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Requests;
using Sfs2X.Exceptions;
using Sfs2X.Entities.Variables;
using Sfs2X.Entities.Data;

/// <summary>
/// Singleton component: Awake keeps the first instance in _instance and destroys the game object of
/// any later one, and the static instance and isAlive read that field.
/// </summary>
public class GameplayOnlineBehaviour : MonoBehaviour {
	public enum t_userStates	{ OFFLINE, ONLINE };
	public enum t_states_game	{ WAIT, PLAY };

	/// <summary>
	/// Raised by the State setter on every assignment, even when the value does not change.
	/// </summary>
	public delegate void OnStateChange();
	public static event OnStateChange onStateChange;

	private static GameplayOnlineBehaviour _instance = null;

	private const float INTERSTITIAL_ON_EXIT = 1f;
	/// <summary>
	/// Added to exp by IncreaseExp for each double piece; plain pieces add XP_PIECE, so a double
	/// and a plain piece give 15.
	/// </summary>
	public const int XP_DOUBLE_PIECE = 10;
	public const int XP_PIECE = 5;
	/// <summary>
	/// Starts ONLINE and becomes OFFLINE only in SFS_onConnectionLost.
	/// </summary>
	private t_userStates state = t_userStates.ONLINE;
	/// <summary>
	/// Set to WAIT by GoToWait and to PLAY only after the backend accepts the room price in
	/// NotifyTicketUse.
	/// </summary>
	private t_states_game state_game;
	// Bucle de juego
	private const int INIT_TIME = 5;
	/// <summary>
	/// These three defaults stay in use only when the room lacks the matching variable read in
	/// Start.
	/// </summary>
	private int roundTime = 15;
	private int pointsToWin = 100;
	private string skinId = "Skin1_DominoFun";
	private string rankTo = string.Empty;
	private string roundUsed = string.Empty;
	private int rankeable = 1; 
	private string currentOpponents = string.Empty;
	public int xp_multiplier = 1;
	/// <summary>
	/// Overwritten by every ActivateDealingTimer call with the requested duration.
	/// </summary>
	private int TIME_DEALING = 5;

	public GameObject messagePopup;

	/// <summary>
	/// -1 means not yet resolved; the ticketObjectId getter looks the id up once and caches it
	/// here.
	/// </summary>
	private int _ticketObjectId = -1;

	private bool isCompetition;

	private GameObject waitMenu; // Panel de espera
	private GameObject playMenu; // Panel principal de la partida
	private GameObject endRoundMenu; // Panel de fin de ronda
	private GameObject endGameMenu; // Panel de fin de partida
	private GameObject dealingPopup;
	private GameObject helpMessage;

	#region EXTERNAL_VAR
	// Exterior
	private int numPlayers;
	private int maxRounds;                  	// - numero máximo de rondas de la partida
	private int maxScore;                       // - puntuación máxima de la partida
	private int exp;                        	// - experiencia que gana el jugador tras la partida
	private int position;                   	// - posición del jugador en la partida (1ª, 2ª, 3ª o 4ª?)

	/// <summary>
	/// Created in Awake, so it is available before Start calls GoToWait.
	/// </summary>
	public SFSCallExtension	sfsCallExtension { get; private set; }
	/// <summary>
	/// Not cached: every access goes through PerpetuousObjectBehaviour, so that object must exist
	/// whenever this is read.
	/// </summary>
	public static SFS sfsClient { get { return PerpetuousObjectBehaviour.Instance.SFSClient.SfsClient; } }

	public t_userStates State {
		get{return state;}
		set {
			state = value;
			if (onStateChange != null) {
				onStateChange();
			}
		}
	}

	public int RoundTime {
		get { return roundTime; }
	}
	public int PointsToWin {
		get { return pointsToWin; }
	}
	public int NumPlayers {
		get { return numPlayers; }
	}
	public string SkinId{
		get { return skinId; }
	}
	public int MaxScore { 
		get { return maxScore; } 
		set { maxScore = value; }
	}
	public bool GameIsEnded {
		get; 
		set;
	}
	public int Exp {
		get { return exp; }
	}
	public int MyPosition {
		get { return position; }
		set { position = value;	}
	}
	#endregion
	
	#region INNER_VAR
	private StopWatch timeToInit;
	// Reparto de fichas
	private System.Diagnostics.Stopwatch timerDealing;	// - timer de las fichas en reparto
	private bool isDealing;                     		// - repartiendo fichas?
	/// <summary>
	/// True from ActivateDealingTimer until GoToEndGame clears it.
	/// </summary>
	public bool IsDealing {															        
		get {
			return isDealing;
		}
	}
	/// <summary>
	/// Returns true only when int.Parse succeeds. "42" gives true; "4.2", an empty string, or a
	/// value beyond the int range throws inside the try and gives false.
	/// </summary>
	public bool IsNumber(string text){
		try
		{
			int res = int.Parse(text);
			return true;

		}catch{
			return false;
		}
	}
	#endregion
	#region IMPORTANT_METHODS
	public static GameplayOnlineBehaviour instance { 
		get { 
			return _instance; 
		} 
	}
	
	public static bool isAlive { 
		get { 
			return _instance != null; 
		} 
	}
	#endregion
    #region playerVariablesInGame
    private List<GameObject> botsList;
    private string NameRoomGame;
    private bool TicketsNotified = false;
    private bool ListNotified = false;
    public AudioClip menuMusic;
    public AudioClip gameMusic;
    /// <summary>
    /// Mirrored to the "disconnectedPlayers" room variable each time an entry is added or removed.
    /// </summary>
    private List<string> disconnectedUsers;
    /// <summary>
    /// Counted during play; CheckAchievements grants "reydobles" at 4 or more, and the AddRewards
    /// continuation resets it to 0.
    /// </summary>
    private int kingDoubles = 0;
    private bool numberOne = false;
    public int KingDoubles
    {
        get { return kingDoubles; }
        set { kingDoubles = value; }
    }
    public bool NumberOne {
        get { return numberOne; }
        set { numberOne = value; }
    }


    private void ChangeMusic(AudioClip clip)
    {
        AudioManager.instance.transform.GetComponent<AudioManager>().SetMusic(clip, 0.2f, 1f);
    }
    private void OnStateChanged()
    {
        Debug.Log("Gameplay state changed to " + state);
    }
        
    #endregion
    #region USERS_COUNT
    private int userCount = 0;
    public int UsersCount
    {
        get { return userCount; }
    }

    public void IncrementNumUsers()
    {
        userCount++;
    }

    /// <summary>
    /// Clamped so extra decrements never make the count negative; it feeds the jackpot in
    /// AddRewardsBySituation.
    /// </summary>
    public void DecrementNumUsers()
    {
        userCount--;
        userCount = userCount < 0 ? 0 : userCount;
    }
    #endregion

    /// <summary>
    /// Each transform.Find below requires a direct child with that exact name, because .gameObject
    /// is read on the result without a null check.
    /// </summary>
    void Awake(){
		if (_instance != null) {          
			Destroy (this.gameObject);     
		} else {					
			_instance = this;
		}

		if (waitMenu == null)
			waitMenu = transform.Find("WaitMenu").gameObject;     
		if (playMenu == null)
			playMenu = transform.Find("PlayMenu").gameObject;	  
		if (endRoundMenu == null)
			endRoundMenu = transform.Find("EndRound").gameObject; 
		if (endGameMenu == null)
			endGameMenu = transform.Find("EndGame").gameObject;   
		if (dealingPopup == null)
			dealingPopup = transform.Find("DealingPopup").gameObject;
		if (helpMessage == null)
			helpMessage = transform.Find("HelpMessage").gameObject;

		// The timer is added as a component on this object, so it is destroyed along with it.
		timeToInit = gameObject.AddComponent<StopWatch> ();
        sfsCallExtension = new SFSCallExtension();
    }

	/// <summary>
	/// Requires sfsClient.room to be the joined game room; each setting is read only when the room
	/// defines it.
	/// </summary>
	void Start()
	{
        ChangeMusic(gameMusic);
        if (sfsClient.room.ContainsVariable("roundTime"))
        {
            roundTime = sfsClient.room.GetVariable("roundTime").GetIntValue();
        }
        if (sfsClient.room.ContainsVariable("pointsToWin"))
        {
            pointsToWin = sfsClient.room.GetVariable("pointsToWin").GetIntValue();
        }
        if (sfsClient.room.ContainsVariable("numPlayers"))
        {
            numPlayers = sfsClient.room.GetVariable("numPlayers").GetIntValue();
        }

        if (sfsClient.room.ContainsVariable("skin"))
        {
            skinId = sfsClient.room.GetVariable("skin").GetStringValue();
        }

        botsList = new List<GameObject>();

        disconnectedUsers = new List<string>();

        // GoToWait sends the ready signal here, so the server learns the player is ready as soon
        // as the scene starts.
        GoToWait();

        // Stored so UpdateStateGame can rejoin this room by name after a reconnect.
        NameRoomGame = sfsClient.room.Name;
	}

    private void OnEnable()
    {
        HUDBehaviour.Instance.OnlineUsers.gameObject.SetActive(false);
        SubscribeEventListeners();
    }

    /// <summary>
    /// Re-shows the HUD online-users counter hidden in OnEnable, drops all subscriptions, then
    /// leaves the game room for the lobby.
    /// </summary>
    private void OnDestroy()
    {
        HUDBehaviour.Instance.OnlineUsers.gameObject.SetActive(true);
        ReleaseEventListeners();
        sfsClient.JoinLobby(null);
    }

    /// <summary>
    /// HideAllMenus(waitMenu) turns playMenu off, and it is turned back on right after, so both
    /// panels end up active while waiting.
    /// </summary>
    public void GoToWait()
    {
        state_game = t_states_game.WAIT;
        waitMenu.SetActive(true);
        HideAllMenus(waitMenu);
        playMenu.SetActive(true);

        sfsCallExtension.UserReadyToPlay(true);
    }

    /// <summary>
    /// Charges the "price" room variable in credits. When the room has no price the sentinel -1
    /// skips the request, and the game never leaves WAIT through this path.
    /// </summary>
    private void NotifyTicketUse()
    {
        var userid = PerpetuousObjectBehaviour.Instance.Account.UserId;
        var gameObjectId = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetId("credits");

        var price = sfsClient.room.ContainsVariable("price") ? sfsClient.room.GetVariable("price").GetIntValue() : -1;

        if (price != -1)
        {
            BackendMethods3.NotifyObjectUse3(gameObjectId, ConsecutionMotiveNegativeV3.use, userid, AlbeRixConfig.GameName,
                                                AlbeRixConfig.GameName, price, (boolOk, dataResponse) =>
            {
                if (boolOk)
                {
                    // The local credit balance is reduced by the same price only after the backend
                    // accepted the charge.
                    PerpetuousObjectBehaviour.Instance.Account.Credits -= price;
                    state_game = t_states_game.PLAY;
                    MaxScore = 0;
                    // Clears the previous game's exp, multiplier and reward icons before the new
                    // game starts.
                    CleanRewards();

                    // The dealing popup is shown only when the play menu is not already in its
                    // PLAY state.
                    if (PlayMenuBehaviour.instance.GameState != PlayMenuBehaviour.state.PLAY)
                    {
                        ShowDealingPopup(true);
                    }


                    if (waitMenu.activeSelf)
                    {
                        waitMenu.SetActive(false);
                    }
                    if (!playMenu.activeSelf)
                    {
                        playMenu.SetActive(true);
                    }
                }
                else
                {
                    ShowMessagePopupImpossiblePlayThisGame();
                }
            });
        }
    }

    /// <summary>
    /// Resolved lazily from the game-object table on first use; later reads return the cached id.
    /// </summary>
    int ticketObjectId
    {
        get
        {
            if (_ticketObjectId < 0)
            {
                _ticketObjectId = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetId("Tickets_DominoFun");
            }

            return _ticketObjectId;
        }
    }

    /// <summary>
    /// whenDone runs only when response.Result is true and this instance still exists. Otherwise
    /// the caller is never called back.
    /// </summary>
    public void NotifyTicketsUse(int amount, System.Action<bool> whenDone)
    {
        var userid = PerpetuousObjectBehaviour.Instance.Account.UserId;

        BackendMethods3.NotifyObjectUse3(ticketObjectId, ConsecutionMotiveNegativeV3.use, userid, AlbeRixConfig.GameName,
                                            AlbeRixConfig.GameName, amount, (ok, response) =>
        {
				if( response.Result && instance != null )
				{
                    if(response.Result && response.Response.ContainsKey("amount"))
                    {
						// The stored ticket count is the server's previousAmount minus one; for
						// example, previousAmount 3 stores 2.
						int previousAmount =  (int)response.Response["previousAmount"] - 1;
                        PerpetuousObjectBehaviour.Instance.Account.SetUserObjectAmount(ticketObjectId, previousAmount);
					}

					whenDone(response.Result);
				}
		});
	}

	//al pulsar el botón de jugar
	public void GoToPlay(){
		NotifyTicketUse();
    }

    /// <summary>
    /// Restarts the dealing timer with INIT_TIME (5) and shows the end-of-round panel if it is
    /// hidden.
    /// </summary>
    public void GoToEndRound(){
		ActivateDealingTimer(INIT_TIME);
        if(!endRoundMenu.activeSelf)			
			endRoundMenu.SetActive(true);			
    }

	/// <summary>
	/// Creates a new Stopwatch on every call, so the previous timer's elapsed time is discarded.
	/// </summary>
	public void ActivateDealingTimer( int time ) {
		timerDealing = new System.Diagnostics.Stopwatch();		
		timerDealing.Start();
		isDealing = true;
		TIME_DEALING = time;
	}

    /// <summary>
    /// Resets the dealing and notification flags and swaps the play panel for the end-game panel.
    /// It then starts the rewards flow and signals the server that the player is ready for another
    /// game.
    /// </summary>
    public void GoToEndGame(){
		isDealing = false;
		TicketsNotified = false;
		ListNotified = false;
        if (!endGameMenu.activeSelf)
            endGameMenu.SetActive(true);
        if (playMenu.activeSelf)
            playMenu.SetActive(false);

		// The callback runs only once rewards are fetched, which is after the points update when
		// exp is positive, so achievements see NumberOne as set by that fetch.
		AddRewards( () => {
			CheckAchievements();
			kingDoubles = 0;
		});
		sfsCallExtension.UserReadyToPlay(true);
    }

    private void CheckAchievements()
    {
        if (kingDoubles >= 4)
        {
            GameStats.Instance.Add("reydobles", 1f);
        }
        if (NumberOne)
        {
            GameStats.Instance.Add("number_one", 1f);
        }
    }

    public void ShowMessage(string message)
	{
		helpMessage.GetComponent<HelpMessageBehaviour>().ShowMessage(message);
	}

	/// <summary>
	/// Leaves active only the panel equal to but, among the wait and play panels; passing null
	/// hides both.
	/// </summary>
	public void HideAllMenus(GameObject but = null){
        waitMenu.SetActive(but != null && but == waitMenu);
        playMenu.SetActive(but != null && but == playMenu);
	}



	/// <summary>
	/// Salir de la partida.
	/// </summary>
	public void Quit(System.Action onDone = null)
	{
		GameObject popup = PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("MessagePopup");
		popup.GetComponent<MessagePopupBehaviour>().Show("crying", Localization.Localize("quit_game"), (MessagePopupActions action) =>
		{                
			switch (action)
			{
		        case MessagePopupActions.Cancel:
					this.Exit(onDone);
		            break;
		        default:
		            break;
		    }                
		}, "Jugar", "Salir", null, null , true, false);
    }

	public void ShowDealingPopup(bool show)
	{
		if (show)
		{
			dealingPopup.SetActive(true);
		}
		else if (dealingPopup.activeSelf)
		{
			dealingPopup.SetActive(false);
		}
	}
    
    /// <summary>
    /// Abandonar la partida y volver al MainMenu.
    /// </summary>
	public void Exit(System.Action onDone = null)
    {
        HideMessagePopup();
        PerpetuousObjectBehaviour.Instance.MenuController.GoToScreen("MainMenu");
    }
	#region SfsEvents
	/// <summary>
	/// Must be balanced by ReleaseEventListeners, since the sfsClient and account handlers
	/// otherwise keep references to this component.
	/// </summary>
	void SubscribeEventListeners() {
        PerpetuousObjectBehaviour.Instance.Account.AddOnUserObjectUpdated(AlbeRixConfig.ProgIdPoints, PointsUpdatedResponse);

        sfsClient.onConnectionLost += SFS_onConnectionLost;
        sfsClient.onUserExitsRoom += SFS_onUserExitsRoom;
        sfsClient.onExtensionResponse += SFS_onExtensionResponse;
        sfsClient.onSFSStateChanged += OnSFSStateChanged;

		onStateChange += OnStateChanged;
	}

	void ReleaseEventListeners() {
        PerpetuousObjectBehaviour.Instance.Account.RemoveOnUserObjectUpdated(AlbeRixConfig.ProgIdPoints, PointsUpdatedResponse);

        sfsClient.onConnectionLost -= SFS_onConnectionLost;
        sfsClient.onUserExitsRoom -= SFS_onUserExitsRoom;
        sfsClient.onExtensionResponse -= SFS_onExtensionResponse;
        sfsClient.onSFSStateChanged -= OnSFSStateChanged;

		onStateChange -= OnStateChanged;
	}

    /// <summary>
    /// Marks the user OFFLINE, which raises onStateChange. A Cancel in the connection popup returns
    /// to the main menu.
    /// </summary>
    void SFS_onConnectionLost(object sender, SFSArgs a)
    {
        State = t_userStates.OFFLINE;

        MessagePopupPredefined.ShowConnectionTrial((MessagePopupActions Action) =>
        {
            if (Action == MessagePopupActions.Cancel)
            {
                PerpetuousObjectBehaviour.Instance.MenuController.GoToScreen("MainMenu");
            }
        });
    }

    private void SFS_onUserExitsRoom(object sender, SFSArgs a)
    {
        User user = (User)a.args["user"];
    }

    /// <summary>
    /// Handles two server commands: "endGame" only sets GameIsEnded, and "stateGame" is passed on
    /// with its params. Other commands are ignored.
    /// </summary>
    private void SFS_onExtensionResponse(object sender, SFSArgs a)
    {
        string cmd;
        cmd = a.args["cmd"] as string;
        switch (cmd)
        {
            case "endGame":
                GameIsEnded = true;
                break;
            case "stateGame":
                CheckStateGameInJoinRoom(a);
                break;
        };
    }

    /// <summary>
    /// Sends a single string room variable; a variable with the same name is sent again with the
    /// new value.
    /// </summary>
    private void AddRoomVariable( string name, string value )
    {
        List<SFSRoomVariable> variables = new List<SFSRoomVariable>();
        variables.Add(new SFSRoomVariable(name, value));
        sfsClient.SetRoomVariables(variables);
    }

    /// <summary>
    /// Rebuilds the whole list as a semicolon-terminated string on each call, so adding u1 and then
    /// u2 publishes "u1;u2;". A name added twice appears twice.
    /// </summary>
    public void AddDisconnectedUser(string user)
    {
        disconnectedUsers.Add(user);
        string users = string.Empty;
        foreach(string u in disconnectedUsers)
        {
            users += u + ";";
        }
        AddRoomVariable("disconnectedPlayers", users);

    }

    /// <summary>
    /// List.Remove drops only the first matching entry, then the full string is republished.
    /// </summary>
    public void RemoveDisconnectedUser(string user)
    {
        disconnectedUsers.Remove(user);
        string users = string.Empty;
        foreach (string u in disconnectedUsers)
        {
            users += u + ";";
        }
        AddRoomVariable("disconnectedPlayers", users);
    }
	#endregion

	#region ApplicationEvents
	void OnApplicationPause() {
	}

	/// <summary>
	/// Disconnects the client before leaving through Exit.
	/// </summary>
	void OnApplicationQuit() {	
		if (sfsClient != null)
			sfsClient.DisconnectAndCleanUp();
		
		Exit( null );
	}
	#endregion

    #region EXPERIENCE
	public void IncreaseExp( Piece p ) {
		if( p.IsDouble ) {
			exp += XP_DOUBLE_PIECE;
		}else{
			exp += XP_PIECE;
		}		
	}

    /// <summary>
    /// Registered for the account's points object. When the XP added by AddRewards is acknowledged,
    /// it shows the experience reward and then requests end-game rewards, continuing with the
    /// stored rewardsDone.
    /// </summary>
    void PointsUpdatedResponse(AccountBehaviour account, string key, int value)
    {
        int addedExp = Exp;

        Logging.Log("Experiencia añadida: " + addedExp, Logging.Level.Log, Logging.Severity.Info);

        BackendGameObjectInfo progInfo = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects["experience_ingame_DominoFun"];
        AddReward(progInfo["sprite"].ToString(), addedExp, endGameMenu.transform.FindChild("ForegroundPanel/Rewards/Rewards").gameObject);

        AddRewardsBySituation(RewardSituation.endgame, endGameMenu.transform.FindChild("ForegroundPanel/Rewards/Rewards").gameObject, rewardsDone);
    }

    private System.Action rewardsDone; // whenDone of AddRewards, once the points update has come (PointsUpdatedResponse)

    /// <summary>
    /// exp is scaled in place, so 35 with multiplier 2 becomes 70. When the result is positive,
    /// whenDone is parked in rewardsDone until PointsUpdatedResponse fires. Otherwise rewards are
    /// requested at once.
    /// </summary>
    private void AddRewards(System.Action whenDone)
    {
		this.exp *= this.xp_multiplier;
		if(Exp > 0) {
            rewardsDone = whenDone;
            PerpetuousObjectBehaviour.Instance.Account.AddXP(Exp);
        }	
		else
		{
			AddRewardsBySituation(RewardSituation.endgame, endGameMenu.transform.FindChild("ForegroundPanel/Rewards/Rewards").gameObject, whenDone);
		}
	}

	/// <summary>
	/// Parents the reward icon under the rewards table and resets its local transform. It then asks
	/// the table to lay out its children again.
	/// </summary>
	private void AddReward( string sprite, int amount, GameObject parent)
    {
        var reward = RewardBehaviour.NewInstance(amount, string.Empty, sprite);
        reward.transform.parent = parent.transform;
        reward.transform.localPosition = new Vector3(0, 0, -1);
        reward.transform.localRotation = Quaternion.identity;
		reward.transform.localScale = Vector3.one;

        parent.GetComponent<UITablePositioned>().repositionNow = true;
    }

    /// <summary>
    /// Destroy in Unity is deferred to the end of the frame, so childCount does not shrink while
    /// this loop walks the children.
    /// </summary>
    private void CleanRewards()
    {
        this.exp = 0;

		this.xp_multiplier = 1;

        for(var i = 0; i < endGameMenu.transform.FindChild("ForegroundPanel/Rewards/Rewards").childCount; i++)
        {
            Destroy(endGameMenu.transform.FindChild("ForegroundPanel/Rewards/Rewards").GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Requests rewards for the given situation. At end of game it sends player count, position and
    /// a jackpot equal to UsersCount times the room price; for example, 4 users at price 50 gives
    /// 200, and a room without a price gives 0.
    /// </summary>
    private void AddRewardsBySituation(RewardSituation rewardSituation, GameObject rewardsRoot, System.Action whenDone)
    {
        var data = new Dictionary<string, string>();

        var price = sfsClient.room.ContainsVariable("price") ? sfsClient.room.GetVariable("price").GetIntValue() : 0;
        var jackpot = UsersCount * price;

        if ( rewardSituation == RewardSituation.endgame )
        {
            data.Add("players_count", NumPlayers.ToString());
            data.Add("player_position", MyPosition.ToString());
            data.Add("jackpot",jackpot.ToString());

        }

        var userId = PerpetuousObjectBehaviour.Instance.Account.UserId;

        BackendMethods3.GetRewards(AlbeRixConfig.GameName, rewardSituation, userId, ConsecutionMotiveV3.prize, AlbeRixConfig.BackendEngine, AlbeRixConfig.Community, AlbeRixConfig.GameName, data, (bool ok, BackendResponse response) =>
        {
            // The response is ignored once this component is gone. Otherwise whenDone runs even
            // when the request failed.
            if (isAlive)
            {
				if (ok)
				{
					var rewards = (List<object>)response.Response["rewards"];

					var acceptedObjs = new List<RewardDealed>();
					foreach (object reward in rewards)
					{
						var rewardObj = reward as Dictionary<string, object>;
						var prog_Id = rewardObj["progId"] as string;

						var progInfo = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects[prog_Id];
						var amount = (int)rewardObj["amount"];

						AddReward(progInfo["sprite"].ToString(), amount, rewardsRoot);

						var gameObjType = progInfo["type"] as string;

						// Sticker rewards are added to the "stickers" stat by their amount.
						if (gameObjType.Equals("sticker"))
						{
								GameStats.Instance.Add("stickers", amount);
								var cardId = (progInfo["info"] as Dictionary<string, object>)["idCollection"] as string;
								var id = int.Parse(cardId);
						}
						//if an competition_activa, add 1 round to the competition
						else if (prog_Id.Equals("experience_DominoFun") && isCompetition)
						{
							var roundsPlayer = 0;
							// Reads the player's current count of the roundUsed object, and adds
							// one more round only when that count is below maxRounds.
							BackendMethods3.GetEntityObjects(userId, roundUsed, (bool boolUser2Object, BackendResponse dataUserObjects2) =>
							{
								if (boolUser2Object)
								{
									var objects2 = dataUserObjects2.Response["objects"] as List<object>;
									if (objects2.Count != 0)
									{
										roundsPlayer = (int)(objects2[0] as Dictionary<string, object>)["amount"];
										if (roundsPlayer < maxRounds)
										{
											BackendMethods3.NotifyObjectConsecution3(roundUsed, AlbeRixConfig.Community,
																						ConsecutionMotiveV3.got, userId, AlbeRixConfig.GameName,
																						1, 1, AlbeRixConfig.Community, (bool boolConsecution, BackendResponse dataConsecution) => { }
							);
										}
									}
								}
							});
						}
						if (gameObjType.Equals("achievement"))
						{
							// This achievement sets NumberOne, which the CheckAchievements call in
							// the GoToEndGame continuation then records.
							if (prog_Id.Equals("achievement_numberone_nombre_DominoFun"))
							{
								NumberOne = true;
							}
						}
					}
				}
				if (whenDone != null)
				{
					whenDone();
				}
			}
        });
    }
    #endregion
    #region matchmakingUsers

    /// <summary>
    /// Once logged in and not coming from a joined state, it rejoins the lobby. It refreshes the
    /// connection UI after joining or after dropping below CONNECTING. It also refreshes it when a
    /// first connection has used up its trials. The comparisons rely on the declaration order of
    /// SFS.SFSState.
    /// </summary>
    void OnSFSStateChanged(SFS sfs, SFS.SFSState previousState)
    {
        if (sfs.State == SFS.SFSState.LOGGED && previousState != SFS.SFSState.JOINED)
        {
            ConnectToServer();
        }
        else if (sfs.State == SFS.SFSState.JOINED || ((previousState >= SFS.SFSState.CONNECTING && sfs.State < SFS.SFSState.CONNECTING)
            || (connectedTimes == 0 && connectionTrialLeft - sfs.TryCount <= 0)))
        {
            ConnectionUpdated();
        }
    }

    void ConnectToServer()
    {
        sfsClient.JoinLobby((bool success) =>
        {
            ConnectionUpdated();
        });
    }

    /// <summary>
    /// Counts successful joins; zero means the first connection has not succeeded yet.
    /// </summary>
    int connectedTimes = 0;
    bool Connected
    {
        get
        {
            return sfsClient.State == SFS.SFSState.JOINED;
        }
    }

    int connectionTrialLeft = 0;

    /// <summary>
    /// When joined, it hides the waiting popup and rejoins the game room. During first-connection
    /// trials it shows a cancellable waiting popup. In any other case it shows a connection popup,
    /// but only when a message popup is already tracked.
    /// </summary>
    void ConnectionUpdated()
    {
        if (Connected)
        {
            connectedTimes++;
            WaitingPopUpBehaviour.instance.Hide(false);
            HideMessagePopup();
            UpdateStateGame();
        }
        else if (connectedTimes == 0 && connectionTrialLeft - sfsClient.TryCount > 0)
        {
            HideMessagePopup();
            WaitingPopUpBehaviour.instance.Show(() => { CancelConnectAndGoBack(); });
        }
        else
        {
            WaitingPopUpBehaviour.instance.Hide(false);
			if(messagePopup != null)
				MessagePopupPredefined.ShowConnectionTrial((MessagePopupActions Action) => { CancelConnectAndGoBack(); });
        }
    }
    void CancelConnectAndGoBack()
    {
		Exit(null);
    }
    private void CheckStateGameInJoinRoom(SFSArgs a) {
        SFSObject map = a.args["params"] as SFSObject;
        var gameState = map.GetUtfString("gameState");

        var canJoinRoom = false;

        if (canJoinRoom && gameState == "NOT_PLAYING")
        {
            sfsClient.JoinLobby(null);
			ShowMessagePopupImpossibleReconnect();
        }
    }


	/// <summary>
	/// The popup is stored in messagePopup so HideMessagePopup can close it; only Accept exits the
	/// match.
	/// </summary>
	public void ShowMessagePopupImpossibleReconnect(){	
		messagePopup = PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("MessagePopup");
		messagePopup.GetComponent<MessagePopupBehaviour>().Show("crying", Localization.Localize("impossible_reconnect"), (MessagePopupActions action) =>
		{
			switch (action)
			{
				case MessagePopupActions.Accept:
					GameplayOnlineBehaviour.instance.Exit(null);
					break;
				default:
					break;
			}
		}, "Close", null , null , null, true, false);
	}
    /// <summary>
    /// Rejoins the room named in Start; if the join fails, the player is sent back to the main
    /// menu.
    /// </summary>
    void UpdateStateGame() {
        sfsClient.JoinGame(NameRoomGame, (success) =>
        {
            if (!success)
            {
				CancelConnectAndGoBack();
            }
        });
    }

	/// <summary>
	/// Writes to the singleton's messagePopup, not to this object's, so HideMessagePopup on that
	/// instance closes it.
	/// </summary>
	public void ShowMessagePopupImpossiblePlayThisGame(){	
		instance.messagePopup = PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("MessagePopup");
		instance.messagePopup.GetComponent<MessagePopupBehaviour>().Show("crying", Localization.Localize("impossible_play"), (MessagePopupActions action) =>
		{
			switch (action)
			{
				case MessagePopupActions.Accept:
					GameplayOnlineBehaviour.instance.Exit(null);
					break;
				default:
					break;
			}
		}, "Close", null , null , null, false, false);
	}

	/// <summary>
	/// Clears the reference after hiding, so repeated calls do nothing.
	/// </summary>
	public void HideMessagePopup(){
		if(messagePopup != null){
			PerpetuousObjectBehaviour.Instance.MenuController.Hide(messagePopup, MenuShownAs.Popup);
			messagePopup = null;
		}
	}

    #endregion
}
