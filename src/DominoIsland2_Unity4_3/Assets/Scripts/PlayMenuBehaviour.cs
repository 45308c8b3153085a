/*
 * Runs the client side of one online domino table: it takes extension responses from the SmartFox
 * client, dispatches them by their "cmd" value, and applies seatings, deals, turns, countdowns,
 * moves, reconnections and round ends to the players, the way and the box deck. Local actions such
 * as dragging a piece, stealing from the deck, passing or a turn timing out go back to the server
 * through SendMove. gameState decides whether Update, MoveReceived and turn countdowns act at all.
 * movesReceived counts the moves applied this round, and it is checked against the server's
 * totalMoves to find gaps. PlayersListReceived must run before StartRound, because it creates
 * userPlayer and lastPlayersMoved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Diagnostics;
using Sfs2X.Requests;
using Sfs2X.Entities.Data;
using Sfs2X.Entities;
using CyteTec.Localization;


/// <summary>
/// Works as a scene singleton: Awake keeps the first instance in _instance and destroys the
/// GameObject of any later one.
/// </summary>
public class PlayMenuBehaviour : MonoBehaviour  {
	
	/// <summary>
	/// Matches the text "PUp-" followed by exactly two digits and captures it in the named group
	/// "pu".
	/// </summary>
	private string pattern = @"(?<pu>PUp-\d{2})"; 
	
	/// <summary>
	/// Values are sent as action strings through ToString(). MoveReceived has cases only for MOVE,
	/// STEAL, CHECK and CHANGE, so any other action received just shows its message.
	/// </summary>
	public enum moveTypes_t {
		MOVE,
		STEAL,
		CHECK,
		CHANGE,
		BARTER,
		STEAL_THIEF
	}
	
	private bool auto = true;
	
	/// <summary>
	/// StartRound and ReconnectionReceived set PLAY, EndReceived sets WAIT, and
	/// setBeReconnectedState sets BERECONNECTED. Only PLAY lets Update, MoveReceived and
	/// CountdownTurnReceived act.
	/// </summary>
	public enum state {
		WAIT, 
		PLAY,
		BERECONNECTED
	}
	
	/// <summary>
	/// Copied from GameplayOnlineBehaviour.RoundTime at the start of each round.
	/// </summary>
	private int _turn_time;
	
	/// <summary>
	/// Text listing each player's dealt pieces, rebuilt in StartRound and exposed through
	/// ContainerPiecesPlayers.
	/// </summary>
	private string dealtPiecesLog = string.Empty;
	
	public PlayerUserController userPlayer;
	
	private static PlayMenuBehaviour _instance = null;
	
	/// <summary>
	/// Replaced in Awake by a Dictionary&lt;string, Texture&gt;.
	/// </summary>
	public IDictionary listUsersTexturesAvatar;
	
	public static event EventHandler onTurnTimeUpdated;
	
	private int roundCount;
	private int countdown;
	
	public GameObject players;
	public GameObject boxDeck;
	public GameObject way;
	public GameObject animPowerup;
	public GameObject animTouchAndDrag;
	public GameObject skin;
	private bool isAnimTouchAndDragShown = false;
	
	private Stopwatch timer;
	
	/// <summary>
	/// User ids in the server's seat order, filled by PlayersListReceived. userPosition is the
	/// index of the local account in this list.
	/// </summary>
	private List<int> playersList;
	private int userPosition;
	
	/// <summary>
	/// User id of the player whose turn it is, taken from "startRound" and "newTurn" params.
	/// </summary>
	private int turn;
	
	private List<int> usuarios = new List<int>();
	
	public int USER_TURN_ANIMATION_DURATION = 3;
	
	public int TOUCH_AND_DRAG_ANIMATION_DURATION = 3;
	
	
	/// <summary>
	/// Most recent movers, newest first. Its length equals the player count and is set in
	/// PlayersListReceived.
	/// </summary>
	private int[] lastPlayersMoved;

	/// <summary>
	/// Dealt pieces as "v1:v2" strings, keyed by username. It is used only to build dealtPiecesLog.
	/// </summary>
	private Dictionary<string, List<string>> piecesForPlayer;
	
	public PlayMenuBehaviour() {
	}
	
	public static PlayMenuBehaviour instance {
		get { return _instance; }
	}
	
	private SFSCallExtension sfsCallExtension {
		get { return GameplayOnlineBehaviour.instance.sfsCallExtension; }
	}

	public int turn_time {
		get { return _turn_time; }
	}

	public static bool isAlive {
		get {
			return PlayMenuBehaviour._instance != null;
		}
	}
	
	public int RoundCount {
		get{ return roundCount; }	
	}
	
	private SFS sfsClient{
		get{ 
			return PerpetuousObjectBehaviour.Instance.GetComponent<SFS>();
		}
	}
	
	public int mySfsId{
		get{
			// Gives -1 while the SFS client has no logged-in user.
			return sfsClient.mySelf != null ? sfsClient.mySelf.Id : -1;
		}
	}
	
	public List<int> PlayerList{
		get{
			return this.playersList;
		}
	}
	
	private PlayMenuBehaviour.state gameState;
	
	public PlayMenuBehaviour.state GameState{
		get{ return this.gameState; }
	}
	
	/// <summary>
	/// Moves applied this round. Clean resets it to 0, and it must stay in step with the server's
	/// "totalMoves" numbering.
	/// </summary>
	private int movesReceived;
	
	public bool isMyTurn {
		// Compares the server turn with the local user id, so userPlayer must already exist.
		get{ return this.turn == userPlayer.gamer.userid ; }
	}

	/// <summary>
	/// While true, Update does not cover the box deck and OnPieceStolen does not send STEAL.
	/// </summary>
	public bool changing = false;
	/// <summary>
	/// The local player's opening piece for the round, found in StartRound. ForceMove sends it
	/// first, and Move clears it once it reaches the way.
	/// </summary>
	private Piece firstPiece = null;

	public AudioClip soundMyTurn = null;
	
	private AudioSource audioSource;

	public List<string> mParticipants;
	public List<int> mParticipantsIds;
	
	/// <summary>
	/// Set by TurnReceived and cleared at the end of every PLAY frame in Update, so the automatic
	/// steal or pass runs only on the first frame after a turn message.
	/// </summary>
	private bool once = false;

	private StopWatch touchAndDragWatch;

	/// <summary>
	/// Makes OnAnimationEnded act only for the game-over animation that EndReceived started.
	/// </summary>
	private bool playingAnimation = false;

	
	#region public methods

	/// <summary>
	/// Leaves PLAY, so moves and countdowns are ignored until ReconnectionReceived sets PLAY again.
	/// </summary>
	public void setBeReconnectedState(){
		this.gameState = state.BERECONNECTED;
	}

	public string ContainerPiecesPlayers
	{
		get {
			return this.dealtPiecesLog;
		}
	}

	#endregion

	#region private methods
	/// <summary>
	/// Children not wired in the inspector are looked up by path. LoadSkin runs after the "Skin"
	/// lookup because it needs that object. For the first instance, PlayMenuBehaviour.instance is
	/// this object.
	/// </summary>
	void Awake () {
		if (PlayMenuBehaviour._instance == null) {
			PlayMenuBehaviour._instance = this;
		} else {
			Destroy (this.gameObject);
		}
		listUsersTexturesAvatar = new Dictionary<string, Texture>();
		if (players == null) {
			players = transform.FindChild ("Players").gameObject;
		}
		if (boxDeck == null) {
			boxDeck = transform.FindChild ("BoxDeck").gameObject;
		}
		if (way == null) {
			way = transform.FindChild("Way").gameObject;
		}
		if (animTouchAndDrag == null) {
			animTouchAndDrag = transform.FindChild("AnimationPanel/Touch_and_drag").gameObject;
		}
		if (skin == null) {
			skin = transform.FindChild("Skin").gameObject;
		}

		LoadSkin ();

		PlayMenuBehaviour.instance.animTouchAndDrag.SetActive(false);

		audioSource = transform.GetComponent<AudioSource> ();

		playersList = new List<int>();

		timer = new Stopwatch();

		mParticipants = new List<string> ();
		mParticipantsIds = new List<int> ();
	}
	
	/// <summary>
	/// Maps GameplayOnlineBehaviour.SkinId to a Resources path for the background texture. An id
	/// not in the switch leaves path unchanged.
	/// </summary>
	public void LoadSkin(){
		string path = string.Empty;
		switch(GameplayOnlineBehaviour.instance.SkinId){
		case "Skin1_DominoFun":
			path = "Skins/GameplaySkinClasica";
			break;
		case "Skin2_DominoFun":
			path = "Skins/GameplaySkinPicnicBackground";
			break;
		case "Skin3_DominoFun":
			path = "Skins/GameplaySkinCoffeeShopBackground";
			break;
		case "Skin4_DominoFun":
			path = "Skins/GameplaySkinOfficeBackground";
			break;
		case "Skin5_DominoFun":
			path = "Skins/GameplaySkinToysBackground";
			break;
		case "Skin6_DominoFun":
			path = "Skins/GameplaySkinSpookyBackground";
			break;
		case "Skin7_DominoFun":
			path = "Skins/GameplaySkinComicBackground";
			break;
		}

		skin.GetComponent<UITexture>().LoadTextureFromResources(path);
	}

	
	// Use this for initialization
	void Start () {		
		// Runs after every Awake, so boxDeck is already resolved when the pieces are created.
		boxDeck.GetComponent<BoxDeckBehaviour>().CreatePieces();
	}
	
	/// <summary>
	/// Resetting the flag lets the touch-and-drag hint appear once more each time the menu is
	/// enabled.
	/// </summary>
	void OnEnable(){
		SubscribeEventListeners();
		isAnimTouchAndDragShown = false;
	}
	
	void OnDisable(){
		ReleaseEventListeners();
	}
	
	/// <summary>
	/// Acts only during PLAY while connected. On the first frame of the local turn, it uncovers the
	/// deck if no piece fits, the deck still has pieces and the round is not over. If no piece fits
	/// in any other case, it sends CHECK to pass. On every PLAY frame it covers an open deck once
	/// stealing is no longer needed.
	/// </summary>
	void Update () {
		if(gameState == PlayMenuBehaviour.state.PLAY && sfsClient.IsConnected){

			bool CanIMove = userPlayer.CanIMove();
			bool BoxHasPieces = BoxDeckBehaviour.instance.NumPieces > 0;
				
			if(isMyTurn){
				if(once){

					
					if(!CanIMove && BoxHasPieces && !EndRound()){
						StartCoroutine(BoxDeckBehaviour.instance.Uncover());
					}else{
						if(!CanIMove){
							sfsCallExtension.SendMove ( moveTypes_t.CHECK.ToString(), userPlayer.gamer.userid, -1, WayBehaviour.wayPosition_t.NONE, false);
						}
					}
				}
			}	
			// Covering is skipped while changing, so a change in progress keeps the deck open.
			if(CanIMove || !BoxHasPieces || EndRound() || !isMyTurn){
				if(!changing && BoxDeckBehaviour.instance.Opened){
					StartCoroutine(BoxDeckBehaviour.instance.Cover());
				}
			}
			once = false;
		}
	}
	
	/// <summary>
	/// Shifts every entry one place right, dropping the oldest, and writes id at index 0. For
	/// example, [5,7,9] with id 3 becomes [3,5,7]. An empty array is left as it is.
	/// </summary>
	private void AddLastPlayersMoved(int id){
		for(int i = lastPlayersMoved.Length-2; i >= 0 ; i--){
			lastPlayersMoved[i+1] = lastPlayersMoved[i];
		}
		if(lastPlayersMoved.Length > 0){
			lastPlayersMoved[0] = id;
		}
	}
	
	/// <summary>
	/// Routes each server command to its handler. Commands not listed are ignored. "ping" and
	/// "getROBOT" are answered straight away through sfsCallExtension.
	/// </summary>
	private void OnExtensionResponse(object sender, SFSArgs a){
		string cmd = a.args["cmd"] as string;
		
		switch(cmd) {
		case "newTurn":
			TurnReceived(a);
			break;

		case "startRound":
			StartRound(a);
			break;

		case "move":
			MoveReceived(a);
			break;

		case "endRound":
			EndReceived(a);
			break;
		case "reconnection":
			ReconnectionReceived(a);
			break;
		case "reconnectionPlayerOpponent":
			ReconnectionOpponentPlayer(a);
			break;
		case "ping":
			sfsCallExtension.SendPingRequest();
			break;
		case "lostMoves":
			LostMovesReceived(a);
			break;
		case "countdownTurn":
			CountdownTurnReceived(a);
			break;
		case "getROBOT":
			sfsCallExtension.SendROBOT(a);
			break;
		case "impossibleReconnect":
			GameplayOnlineBehaviour.instance.ShowMessagePopupImpossibleReconnect();
			break;
		}
	}


	
	/// <summary>
	/// Reuses the seat found by the old user id and writes the new id, avatar and username into it.
	/// If replacePlayer is set, the seat is treated as an opponent and refreshed.
	/// </summary>
	private void ReconnectionOpponentPlayer(SFSArgs a){
		Logging.LogDebug("DominoExtension - Reconnection opponent player");
		SFSObject dataObj = a.args["params"] as SFSObject;
		int userIdOld = AccesorSFSObject.GetValueInt (dataObj, "userIdOld");
		int userId = AccesorSFSObject.GetValueInt (dataObj, "userId");
		string avatar = AccesorSFSObject.GetValueString(dataObj, "avatar");
		string username = AccesorSFSObject.GetValueString(dataObj, "username");
		bool replacePlayer = AccesorSFSObject.GetValueBool(dataObj, "replacePlayer");

		if(replacePlayer){
			replacePlayer = dataObj.GetBool("replacePlayer");
		}

		PlayerController player = PlayersBehaviour.instance.FindById(userIdOld);
		player.gamer.avatar = avatar;
		player.gamer.username = username;
		player.gamer.userid = userId;

		if(replacePlayer){
			PlayerOpponentController opponent = player as PlayerOpponentController;
			opponent.UpdateReplace();
		}
		
	}
	
	public void DeactiveCountdownTurn(){
		PlayersBehaviour.instance.DeactivePlayerCountdown();
	}
	
	/// <summary>
	/// Acts only on the local turn. At 5 seconds left it plays the AudioSource's clip, and at 0 it
	/// plays the turn automatically through CancelTurn.
	/// </summary>
	private void TurnCountdownReceived(int countdown){
		
		if(isMyTurn && countdown==5){
			audioSource.Play();
		}
		
		if(isMyTurn && countdown == 0){
			CancelTurn();
		}
	}
	
	/// <summary>
	/// Plays a timed-out turn for the local player. If a piece fits, it plays one. If not, it draws
	/// random deck pieces and sends each new one as STEAL with the last flag true, until a drawn
	/// piece fits or as many distinct pieces as the deck held have been sent. If nothing fits, it
	/// passes with Check. For example, with 3 pieces in the deck, where the first draw does not fit
	/// and the second does, two STEALs are sent and no CHECK.
	/// </summary>
	public void CancelTurn(){
		
		userPlayer.SetActive(false, -1);

		List<int> simulatedStealPieces = new List<int>();
		bool CanIMove = userPlayer.CanIMove();
		if(CanIMove){
			ForceMove();	
		}else{

			List<Piece> simulatePieces = new List<Piece>(userPlayer.ListPieces);
			
			int BoxdeckPiecesLength = BoxDeckBehaviour.instance.NumPieces;

			bool SimulateCanIMove = true;
			// With an empty deck there is nothing to draw, so the turn is passed at once.
			if(BoxdeckPiecesLength > 0){
				while(SimulateCanIMove){
					if(simulatedStealPieces.Count < BoxdeckPiecesLength){
						Piece piece = ForceSteal();
						if(!simulatedStealPieces.Contains(piece.Id)){
							Logging.LogWarning("Ficha robada "+piece.Value1+":"+piece.Value2, null);
							Logging.LogWarning("Id Piece "+piece.Id, null);
							sfsCallExtension.SendMove(moveTypes_t.STEAL.ToString(), userPlayer.gamer.userid, piece.Id, WayBehaviour.wayPosition_t.NONE, true);
							simulatedStealPieces.Add(piece.Id);
							simulatePieces.Add(piece);
							SimulateCanIMove = !userPlayer.CanIMoveWithThisPiece(piece);
						}
					}else{
						break;
					}
				}
				if(SimulateCanIMove){
					Check();
				}
			}
			else{
				Check();
			}
			
		}
	}
	
	/// <summary>
	/// Returns true as soon as any piece has a value equal to either open end of the way. An empty
	/// list returns false.
	/// </summary>
	private bool SimulateCanIMove(List<Piece> simulatePieces){
		
		bool simulateCanIMove = false;
		int i = 0;
		while(!simulateCanIMove && (i<simulatePieces.Count)){
			bool value1 = simulatePieces[i].Value1 == WayBehaviour.instance.RightValue || simulatePieces[i].Value1 == WayBehaviour.instance.LeftValue;
			bool value2 = simulatePieces[i].Value2 == WayBehaviour.instance.RightValue || simulatePieces[i].Value2 == WayBehaviour.instance.LeftValue;
			if (value1 || value2) {
				simulateCanIMove = true;
			}
			else{
				++i;
			}
		}
		return simulateCanIMove;
	}
	
	/// <summary>
	/// Adds one entry for each end a piece fits. For example, with left end 3 and right end 5,
	/// piece 3:5 gives two entries, RIGHT and then LEFT.
	/// </summary>
	public List<KeyValuePair<Piece ,WayBehaviour.wayPosition_t>> simulatePiecesICanMove(List<Piece> simulatePieces){
		List<KeyValuePair<Piece ,WayBehaviour.wayPosition_t>> KeysList = new List<KeyValuePair<Piece, WayBehaviour.wayPosition_t>>();
		foreach (Piece p in simulatePieces){
			if (p.Value1 == WayBehaviour.instance.RightValue || p.Value2 == WayBehaviour.instance.RightValue)
				KeysList.Add(new KeyValuePair<Piece, WayBehaviour.wayPosition_t>(p, WayBehaviour.wayPosition_t.RIGHT));
			if (p.Value1 == WayBehaviour.instance.LeftValue || p.Value2 == WayBehaviour.instance.LeftValue)
				KeysList.Add(new KeyValuePair<Piece, WayBehaviour.wayPosition_t>(p, WayBehaviour.wayPosition_t.LEFT));
		}		
		return KeysList;
	}
	
	/// <summary>
	/// The opening piece goes first, with position NONE. Otherwise the first pair from
	/// GetPiecesIcanMove is played. If no pair exists, nothing is sent.
	/// </summary>
	public void ForceMove(){
			
			if(firstPiece != null){
				sfsCallExtension.SendMove("MOVE", userPlayer.gamer.userid, firstPiece.Id, WayBehaviour.wayPosition_t.NONE, false);	
				firstPiece = null;
			}
			else{
				
				List<KeyValuePair< Piece, WayBehaviour.wayPosition_t >> forcedPieces = userPlayer.GetPiecesIcanMove();

				if(forcedPieces.Count >0){
					sfsCallExtension.SendMove("MOVE", userPlayer.gamer.userid, forcedPieces[0].Key.Id, forcedPieces[0].Value, false);
				}
			}

		
	}
	
	
	public Piece ForceSteal(){
		return BoxDeckBehaviour.instance.GetRandomPiece();
	}
	
	
	/// <summary>
	/// Shows the hint at most once per enable. The StopWatch counts down
	/// TOUCH_AND_DRAG_ANIMATION_DURATION and its callback hides the hint again.
	/// </summary>
	public void ShowTouchAndDragAnimation( object sender, EventArgs args )
	{
		if( !this.isAnimTouchAndDragShown )
		{
			animTouchAndDrag.SetActive(true);
			this.isAnimTouchAndDragShown = true;
			touchAndDragWatch = animTouchAndDrag.GetComponent<StopWatch>();
			touchAndDragWatch.StartCoundown( TOUCH_AND_DRAG_ANIMATION_DURATION );
			touchAndDragWatch.onCountDown = (StopWatch stopWatch) => {
				animTouchAndDrag.SetActive(false);
			};
		}
	}

	/// <summary>
	/// Applies a live move during PLAY only. The counter is raised before the check, so it must
	/// equal the server's totalMoves for this message. For example, with 4 applied and totalMoves
	/// 6, it becomes 5, which does not match, so it returns to 4 and LostMovesRequest(4) is sent.
	/// The message itself is not applied, and the missing moves come back through "lostMoves". A
	/// message without totalMoves leaves it at 0, which never equals the raised counter.
	/// </summary>
	private void MoveReceived(SFSArgs a){
		SFSObject obj = a.args["params"] as SFSObject;
		
		if(gameState == PlayMenuBehaviour.state.PLAY){
			
			movesReceived++;
			object userId = null;
			int playerId = -1; 
			int pieceId = -1;
			string actionData = null; 
			string wayPosition = string.Empty;
			int totalMoves = 0;
			
			if(obj.ContainsKey("playerId")) {
				playerId = obj.GetInt("playerId");
			}
			if(obj.ContainsKey("pieceId")) {
				pieceId = obj.GetInt("pieceId");
			}
			if(obj.ContainsKey("wayPosition")){
				wayPosition = obj.GetUtfString("wayPosition");
			}
			if(obj.ContainsKey("action")) {
				actionData = obj.GetUtfString("action");
			}
			if(obj.ContainsKey("totalMoves")) {
				totalMoves = obj.GetInt("totalMoves");
			}
			if(movesReceived != totalMoves){
				movesReceived--;
				sfsCallExtension.LostMovesRequest(movesReceived);
			}else{
				PlayerController player = PlayersBehaviour.instance.FindById(playerId);
				
				if(player != null){
					
					AddLastPlayersMoved( player.gamer.userid );
					
					Piece p = null; 
					// MOVE and CHANGE take the piece from the mover's hand, and STEAL takes it
					// from the box deck. A piece id that is not found skips the action, but the
					// message is still shown.
					switch(actionData){
						case "MOVE":
							p = player.GetComponent<PlayerController>().GetPieceById(pieceId);
							if(p != null){
								Move(player, p, wayPosition);	
							}
							break;
						case "STEAL":
							p = BoxDeckBehaviour.instance.GetPieceById(pieceId);
							if(p != null){
								Steal(player, p);
							}
							break;
						case "CHECK":
							if(isMyTurn){
								userPlayer.SetActive(false, -1);
							}
							break;
						case "CHANGE":
							p = player.GetComponent<PlayerController>().GetPieceById(pieceId);
							if(p != null){
								Change(player, p);
							}
							break;
					}
					player.ShowMessage(actionData);
				}
			}
		}
	}

	/// <summary>
	/// Replays a stored move in the same way as MoveReceived, but with no gameState or totalMoves
	/// check. An unknown player id falls back to the local player, and CHECK does nothing. It still
	/// raises movesReceived so that later live moves match totalMoves.
	/// </summary>
	private void MoveWhileDisconnected(SFSObject obj){

		
		movesReceived++;
		object userId = null;
		int playerId = -1; 
		int pieceId = -1;
		string actionData = null; 
		string wayPosition = string.Empty;

		
		if(obj.ContainsKey("playerId")) {
			playerId = obj.GetInt("playerId");
		}
		if(obj.ContainsKey("pieceId")) {
			pieceId = obj.GetInt("pieceId");
		}
		if(obj.ContainsKey("wayPosition")){
			wayPosition = obj.GetUtfString("wayPosition");
		}
		if(obj.ContainsKey("action")) {
			actionData = obj.GetUtfString("action");
		}
		
		
		PlayerController player = PlayersBehaviour.instance.FindById(playerId);
		
		if(player == null){
			player = userPlayer;
		}
		if(player != null){
			AddLastPlayersMoved( player.gamer.userid );

			Piece p = null; 
			switch(actionData){
				case "MOVE":
					p = player.GetComponent<PlayerController>().GetPieceById(pieceId);
					if(p != null){
						Move(player, p, wayPosition);
					}
					break;
				case "STEAL":
					p = BoxDeckBehaviour.instance.GetPieceById(pieceId);
					if(p != null){
						Steal(player, p);
					}
					break;
				case "CHECK":
					break;
				case "CHANGE":
					p = player.GetComponent<PlayerController>().GetPieceById(pieceId);
					if(p != null){
						Change(player, p);
					}
					break;
			}
		}
	}
	
	#region Request Actions
	/// <summary>
	/// Only stops the turn warning sound started at the 5-second countdown.
	/// </summary>
	private void AvanceTurn(){
		if(audioSource.isPlaying){
			audioSource.Stop();
		}

	}
	#endregion
	#region Response Actions
	/// <summary>
	/// For the local player it counts doubles, adds experience, deselects the piece and hides the
	/// drop positions. The sound is stopped only while pieces are left in hand. Every mover's piece
	/// is then added to the way at the given position string.
	/// </summary>
	private void Move(PlayerController player, Piece piece, string wayPosition){
		
		if(player == userPlayer.GetComponent<PlayerController>()){
			if(piece.Value1 == piece.Value2){
				GameplayOnlineBehaviour.instance.KingDoubles++;
			}
			GameplayOnlineBehaviour.instance.IncreaseExp(piece);
			piece.IsSelected = false;
			WayBehaviour.instance.ShowPositions(false);

			if(userPlayer.GetComponent<PlayerController>().NumPieces>0){
				AvanceTurn();	
			}
		}
		if(piece == firstPiece){
			firstPiece = null;
		}
		WayBehaviour.instance.AddPiece(piece, wayPosition);
		
	}
	#endregion
	
	/// <summary>
	/// Only the local player's stolen pieces get an enabled collider, so only those can be touched.
	/// </summary>
	private void Steal(PlayerController player, Piece piece){
		player.AddPiece(piece);
		if(userPlayer.GetComponent<PlayerController>().gamer.userid == player.gamer.userid){
			 piece.collider.enabled = true;
		}
	}
	
	/// <summary>
	/// Runs when a piece is drawn from the deck. NeedToStolen stays true until a drawn piece fits,
	/// and each draw is reported as STEAL unless changing is set.
	/// </summary>
	private void OnPieceStolen(Piece piece){
		lock(this){	
			if(userPlayer.NeedToStolen){
				userPlayer.NeedToStolen = !userPlayer.CanIMoveWithThisPiece(piece);
				if(!this.changing){
					sfsCallExtension.SendMove(moveTypes_t.STEAL.ToString(), userPlayer.gamer.userid, piece.Id, WayBehaviour.wayPosition_t.NONE, false);
				}
			}
		}
	}
	/// <summary>
	/// Passes the turn and silences the turn warning.
	/// </summary>
	private void Check(){
		sfsCallExtension.SendMove(moveTypes_t.CHECK.ToString(), userPlayer.gamer.userid, -1, WayBehaviour.wayPosition_t.NONE, false);
		AvanceTurn();
	}
	
	private void Change(PlayerController player, Piece piece){
		BoxDeckBehaviour.instance.ReturnPiece(piece);
	}
	
	
	/// <summary>
	/// Ends the round: it stops the countdown, sets WAIT and stores each player's int array as
	/// [ranking, points, roundPoints]. opc chooses the banner. 1 means the target score was reached
	/// and someone emptied their hand (game over). 2 means the target was not reached but someone
	/// emptied their hand (end of round). 3 and 4 are the blocked-game versions of these two. The
	/// handler is subscribed before the animation plays, so its end is not missed.
	/// </summary>
	private void EndReceived(SFSArgs a){
		this.DeactiveCountdownTurn();
		gameState = state.WAIT;
		SFSObject obj = a.args["params"] as SFSObject;
		
		foreach(PlayerController player in PlayersBehaviour.instance.PlayersList){
			if(obj.ContainsKey(player.gamer.userid.ToString())){
				int[] endResult = obj.GetIntArray(player.gamer.userid.ToString());		
				player.Ranking = endResult[0];
				player.Points = endResult[1];
				player.RoundPoints = endResult[2];
			}	
		}

		transform.FindChild("AnimationPanel/game_over").gameObject.SetActive(true);
		AnimationPlayer.onAnimationEnded += new AnimationPlayer.OnAnimationEnded(OnAnimationEnded);
		playingAnimation = true;
		UILabel[] labels = transform.FindChild("AnimationPanel/game_over").GetComponentsInChildren<UILabel>();
		UIButtonMusic sound = transform.FindChild("AnimationPanel/game_over").GetComponent<UIButtonMusic>();

		List<Animation> animationsList = new List<Animation>();
		string label = string.Empty;
		int opc = 0;
		if(GameplayOnlineBehaviour.instance.MaxScore >= GameplayOnlineBehaviour.instance.PointsToWin){
			opc+=1;
		}else{
			opc+=2;
		}
		if(!PlayersBehaviour.instance.AnybodyFinish()){
			opc+=2;
		}
		switch(opc){
			case 1:
				label = "Partida finalizada";
				break;
			case 2:
				label = "Final de Ronda";
				break;
			case 3:
				label = "Tables_final_partida";
				break;
			case 4:
				label = "Tablas_final_ronda";
				break;
		}
		label = Localization.Localize(label);
		for(int i=0; i < labels.Length; i++){
			labels[i].text = label;
		}
		animationsList.Add(transform.FindChild("AnimationPanel/game_over").GetComponentInChildren<Animation>());
		
		AnimationPlayer animationPlayer = AnimationPlayer.NewInstance();
		animationPlayer.Init(animationsList, true);
		animationPlayer.PlayOnce();
		
		NGUITools.PlaySound(sound.audioClip, sound.volume, sound.pitch);		
		
	}

	/// <summary>
	/// Unsubscribes itself. The playingAnimation guard makes it hide the banner and call
	/// GoToEndRound once for the game-over animation.
	/// </summary>
	private void OnAnimationEnded(){
		AnimationPlayer.onAnimationEnded -= new AnimationPlayer.OnAnimationEnded(OnAnimationEnded);
		if( playingAnimation )
		{
			playingAnimation = false;
			transform.FindChild("AnimationPanel/game_over").gameObject.SetActive(false);
			GameplayOnlineBehaviour.instance.GoToEndRound();
		}
	}
	
	/// <summary>
	/// The round ends when a player has no pieces left, or when nobody can move and the deck is
	/// empty.
	/// </summary>
	private bool EndRound(){
		return (PlayersBehaviour.instance.AnybodyFinish() || (PlayersBehaviour.instance.NobodyCanMove() && BoxDeckBehaviour.instance.NumPieces <= 0));	
	}
	
	/// <summary>
	/// The event arguments carry the piece id and the way position as ints, and the position is
	/// cast to wayPosition_t.
	/// </summary>
	private void SendMovePiece(object obj, EventArguments arg){
		int pieceId = (int)arg["id"];
		WayBehaviour.wayPosition_t position = (WayBehaviour.wayPosition_t)(int)arg["position"];
		sfsCallExtension.SendMove(moveTypes_t.MOVE.ToString(), userPlayer.gamer.userid, pieceId, position, false);
	}
	
	/// <summary>
	/// These are static events, so each subscription must be paired with the removal in
	/// ReleaseEventListeners. Otherwise a disabled menu would still receive them.
	/// </summary>
	private void SubscribeEventListeners() {
		
		Piece.onMovePieceEvent += SendMovePiece;
		WayBehaviour.onScrollActiveEvent += ShowTouchAndDragAnimation;
		Piece.onPieceStolen += OnPieceStolen;
		sfsClient.onExtensionResponse += OnExtensionResponse;
	}
	
	private void ReleaseEventListeners() {
		
		Piece.onMovePieceEvent -= SendMovePiece;
		WayBehaviour.onScrollActiveEvent -= ShowTouchAndDragAnimation;
		Piece.onPieceStolen -= OnPieceStolen;
		sfsClient.onExtensionResponse -= OnExtensionResponse;
	}

	/// <summary>
	/// Empties hands, the way and the deck between rounds. Setting movesReceived to 0 makes the
	/// server's totalMoves numbering restart for each round.
	/// </summary>
	public void Clean(){
		foreach(PlayerController player in PlayersBehaviour.instance.PlayersList){
			player.CleanPieces();
			player.SetActive(false, -1);
		}
		way.GetComponent<WayBehaviour>().Reset ();
		way.GetComponent<WayBehaviour>().ShowPositions(false);
		boxDeck.GetComponent<BoxDeckBehaviour>().Reset();
		this.movesReceived = 0;
	}

	/// <summary>
	/// Removes the local player and the seating. PlayersListReceived must run again before the next
	/// StartRound.
	/// </summary>
	public void Restart(){
		roundCount = 0;
		GameObject.Destroy(userPlayer.gameObject);
		userPlayer = null;
		players.GetComponent<PlayersBehaviour>().CleanPlayers();
		playersList.Clear();
		way.GetComponent<WayBehaviour>().Reset();
	}


	
	/// <summary>
	/// Starts a round: it sets PLAY, resets the table and deals. The params map each user id string
	/// to an int array of piece ids, and those pieces are moved from the box deck into hands. Then
	/// the way is opened with the first piece and the turn is set. The color animation runs only
	/// from the second round on.
	/// </summary>
	public void StartRound(SFSArgs a) {
		
		gameState = state.PLAY;
		this._turn_time = GameplayOnlineBehaviour.instance.RoundTime;
		Clean();
		if (EndRoundBehaviour.IsAlive) {EndRoundBehaviour.instance.Close();}
		HUDBehaviour.Instance.OnlineUsers.gameObject.SetActive(false);
		
		SFSObject obj = a.args["params"] as SFSObject;
		
		// Usernames must be distinct here, because Dictionary.Add throws on a repeated key.
		piecesForPlayer = new Dictionary<string, List<string>> ();

		foreach(PlayerController player in PlayersBehaviour.instance.PlayersList){
			piecesForPlayer.Add (player.gamer.username, new List<string>());
		}
		
		foreach(PlayerController player in PlayersBehaviour.instance.PlayersList){
			if(obj.ContainsKey(player.gamer.userid.ToString())){
				int[] idPieces = obj.GetIntArray(player.gamer.userid.ToString());
				for(int i=0; i<idPieces.Length; i++){
					Piece piece = boxDeck.GetComponent<BoxDeckBehaviour>().GetPieceById(idPieces[i]);
					player.AddPiece(piece);
					piecesForPlayer[player.gamer.username].Add(piece.Value1 + ":" + piece.Value2);
				}
			}
		}

		foreach(PlayerController player in PlayersBehaviour.instance.PlayersList){
			PlayerOpponentController opp = player as PlayerOpponentController;
			if(opp != null){
				opp.ActiveUpdatePiecesContainerState();
			}
		}

		dealtPiecesLog = string.Empty;
		foreach (KeyValuePair<string, List<string>> pair in piecesForPlayer) {

			// Produces, for example, " Player : P1\n Pieces:   3:5  6:6\n" for each player.
			dealtPiecesLog += " Player : " + pair.Key + "\n Pieces: ";

			List<string> pieces = pair.Value;
			foreach(string piece in pieces){
				dealtPiecesLog += "  "+piece;
			}
			dealtPiecesLog += "\n";
		}

		Logging.LogDebug(dealtPiecesLog);
			

		int firstPieceId = -1;
		int value1 = -1;
		int value2 = -1;
		int firstPlayer = -1;
		
		if(obj.ContainsKey("firstPiece")) {
			firstPieceId = obj.GetInt("firstPiece");
		}
		if(obj.ContainsKey("value1")) {
			value1 = obj.GetInt("value1");
		}
		if(obj.ContainsKey("value2")) {
			value2 = obj.GetInt("value2");
		}
		if(obj.ContainsKey("firstPlayer")) {
			firstPlayer = obj.GetInt("firstPlayer");
		}
		
		way.GetComponent<WayBehaviour>().Init(firstPieceId, value1, value2);
		
		// Only the opening player keeps firstPiece, so that ForceMove can play it if their turn
		// times out.
		if(firstPlayer == userPlayer.gamer.userid){
			foreach(Piece piece in userPlayer.ListPieces){
				if(piece.Id == firstPieceId){
					firstPiece = piece;
				}
			}
		}
		
		// Read without ContainsKey, so "turn" must be present in the params.
		int turnId = obj.GetInt ("turn");
		turn = turnId;
		roundCount++;
		NextPlayerByTurn(turnId);
		PlayersBehaviour.instance.ShowMessage(turnId, "START");
		
		if(RoundCount > 1){
			ScoresBehaviour.instance.PlayColorAnimation();
		}
		GameplayOnlineBehaviour.instance.ShowDealingPopup(false);
	}
	
	/// <summary>
	/// Restores the game after a reconnect by replaying only the stored moves from index
	/// movesReceived onward. For example, with 7 already applied and 10 stored, it replays indices
	/// 7, 8 and 9. It then sets PLAY.
	/// </summary>
	private void ReconnectionReceived(SFSArgs a){
		Logging.LogDebug("DominoExtension - Received game state");
		SFSObject obj = a.args["params"] as SFSObject;
		
		int userId = obj.GetInt( "userId" );
		int turnId = obj.GetInt( "turn" );

		NextPlayerByTurn(turnId);
				
		SFSUser user = sfsClient.room.GetUserById(userId) as SFSUser;
		ISFSArray movesReconnected = (SFSArray)obj.GetSFSArray("moves");

		for(int i=movesReceived; i < movesReconnected.Size(); i++){
			MoveWhileDisconnected((SFSObject)movesReconnected.GetSFSObject(i));
		}
		
		int userIdSelf = AccesorSFSUser.UserId(user);
		
		gameState = state.PLAY;
	}
	
	/// <summary>
	/// Setting once lets the next Update decide on an automatic steal or pass. A missing "turn"
	/// keeps the previous turn.
	/// </summary>
	private void TurnReceived(SFSArgs a){
		
		once = true;
		
		SFSObject obj = a.args["params"] as SFSObject;
		
		if(obj.ContainsKey("turn")) {
			turn = obj.GetInt("turn");
		}
		
		int countdown = -1;
		if(obj.ContainsKey("countdown")) {
			countdown = obj.GetInt("countdown");
		}
		
		NextPlayerByTurn(turn, countdown);
	}
	
	/// <summary>
	/// On the local turn, it shows "can't move" when nothing fits, the deck is empty and the round
	/// continues. Otherwise, while the round continues, it shows the turn message and animation.
	/// </summary>
	public void CheckTurnMessage(){
		
		if (isMyTurn) {
			if (!userPlayer.CanIMove() && BoxDeckBehaviour.instance.NumPieces <= 0 && !EndRound()) {
				GameplayOnlineBehaviour.instance.ShowMessage(Localization.Localize("NO_CAN_MOVE"));
			} else if (!EndRound()) {
				GameplayOnlineBehaviour.instance.ShowMessage(Localization.Localize("IS_MY_TURN"));
				userPlayer.PlayTurnAnimation(USER_TURN_ANIMATION_DURATION);
			}
		}
	}
	
	/// <summary>
	/// A countdown of -1 is passed on when the server gave none.
	/// </summary>
	private void NextPlayerByTurn(int turn, int countdown = -1){		
		instance.CheckTurnMessage();
		PlayersBehaviour.instance.SetActivePlayer(turn, countdown);
	}
	
	/// <summary>
	/// Fills score rows InfoPlayer0, InfoPlayer1 and so on in PlayersList order. Points are padded
	/// to three digits: 7 shows as "007", 42 as "042" and 150 as "150".
	/// </summary>
	public void UpdateScores(){
		int i = 0;
		foreach(PlayerController player in PlayersBehaviour.instance.PlayersList){
			Transform InfoPlayerTransform = transform.FindChild(string.Format("Scores/Grid/InfoPlayer{0}", i));
			InfoPlayerTransform.gameObject.SetActive(true);
			InfoPlayerTransform.FindChild("Name").GetComponent<UILabel>().text = player.gamer.username;
			string scores = string.Empty;
			
			if(player.Points < 10){
				scores = "00";
			}else if(player.Points < 100){
				scores = "0";
			}
			InfoPlayerTransform.FindChild("Points").GetComponent<UILabel>().text = scores+player.Points.ToString();
			i++;
		}
	}
	
	/// <summary>
	/// The countdown is applied only during PLAY. A missing value is passed on as -1.
	/// </summary>
	private void CountdownTurnReceived(SFSArgs a){
		SFSObject obj = a.args["params"] as SFSObject;
		int countdown = -1;
		
		if(obj.ContainsKey("countdown")) {
			countdown = obj.GetInt("countdown");
		}
		if(gameState == state.PLAY){
			PlayersBehaviour.instance.SetActivePlayerCountdown(countdown);			
			this.TurnCountdownReceived(countdown);
		}
	}
	
	/// <summary>
	/// Applies every move the server returns after a LostMovesRequest, in array order, through
	/// MoveWhileDisconnected.
	/// </summary>
	private void LostMovesReceived(SFSArgs a){
		
		SFSObject obj = a.args["params"] as SFSObject;
		ISFSArray lostMoves = (SFSArray)obj.GetSFSArray("moves");

		for(int i = 0; i < lostMoves.Size(); i++){
			MoveWhileDisconnected((SFSObject)lostMoves.GetSFSObject(i));
		}
	}
	
	
	
	
	/// <summary>
	/// Seats the players. It finds the local account's backend user id in playersList, creates the
	/// local player, and then adds opponents in seat order, wrapping around the list. For example,
	/// with [11,22,33,44] and the local id 33, the opponents 44, 11 and 22 get positions 0, 1 and
	/// 2. With only two players, the single opponent gets position 1.
	/// </summary>
	public void PlayersListReceived(SFSArgs a) {
		
		SFSObject obj = a.args["params"] as SFSObject;
		
		PlayersBehaviour.instance.CleanPlayers();
		this.playersList = new List<int> (obj.GetIntArray("playersList"));
		
		List<string> usersNames = new List<string>(obj.GetUtfStringArray("gamersUsername"));
		List<string> usersAvatar = new List<string>(obj.GetUtfStringArray("gamersAvatar"));
		List<string> usersCountries = new List<string>(obj.GetUtfStringArray("gamersCountries"));
		
		int position = 0;
		int myUserIdBackend = PerpetuousObjectBehaviour.Instance.Account.UserId;
		this.playersList.ForEach( player => {
			if(myUserIdBackend == player){
				userPosition = position;
			}
			position++;
		});
		
		lastPlayersMoved = new int[playersList.Count];
		
		int userid = playersList[userPosition];
		string avatar = usersAvatar[userPosition];
		string country = usersCountries[userPosition];
		string username = usersNames[userPosition];
		GamerInfo data = new GamerInfo(userid, avatar, username, country, 0);
		this.userPlayer = PlayersBehaviour.instance.AddUserPlayer(data);
		
		int i = 0; 
		int playerPosition = userPosition + 1;
		while(i < playersList.Count - 1) {
			if(playerPosition >= playersList.Count){
				playerPosition = 0;
			}

			userid = playersList[playerPosition];
			// Opponent details fall back to empty strings when the server arrays are shorter than
			// playersList. The local player's lookups have no such fallback.
			avatar = (usersAvatar.Count > playerPosition)?usersAvatar[playerPosition]:string.Empty;
			country = (usersCountries.Count > playerPosition)?usersCountries[playerPosition]:string.Empty;
			username = (usersNames.Count > playerPosition)?usersNames[playerPosition]:string.Empty;
			data = new GamerInfo(userid, avatar, username, country, 0);
			PlayerController.opponentPosition_t opponentPosition = (PlayerController.opponentPosition_t)((playersList.Count == 2) ? 1 : i );				
			PlayersBehaviour.instance.AddOpponentPlayer(data, opponentPosition);   			
			playerPosition++;
			i++;
		}
		UpdateScores();
	}
	#endregion
}
