/*
 * Builds SFSObject payloads and sends them as SmartFoxServer extension requests to the current
 * room, through the SFS component on the PerpetuousObjectBehaviour instance. Simple requests such
 * as start, ready, ping, move, lost moves, add or remove bot, and check box are sent directly. Bot
 * and robot requests first need a user id, which comes from the given bot string, a backend
 * opponent lookup or a backend robot login. GetNewNPC then fetches that user's profile and sends
 * it as "sendBot" or "sendROBOT". Every send goes through CallExtension, which reads sfsClient on
 * each call.
 */
using UnityEngine;
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using System;

public class SFSCallExtension {

	/// <summary>
	/// Chooses the command GetNewNPC sends: bot sends "sendBot" and ROBOT sends "sendROBOT".
	/// </summary>
	public enum type_NPC
	{
		bot = 0,
		ROBOT = 1,
	}
	/// <summary>
	/// Looked up on every access rather than cached, so each request uses the SFS component that is
	/// on the perpetual object at send time.
	/// </summary>
	private SFS sfsClient{
		get {
			return PerpetuousObjectBehaviour.Instance.GetComponent<SFS>();
		}
	}

	public SFSCallExtension (){
	}

	public void SendStartGame (){
		this.CallExtension("startGameRequest",null);
	}

	public void SendRemoveBot (WaitMenuUserBehaviour botToRemove){
		SFSObject obj = new SFSObject ();
		// The box id goes under "idWaitinBox" here, while CheckBoxWaiting and AddBot use
		// "boxWaitingId".
		obj.PutInt ("idWaitinBox", botToRemove.CreationId);
		obj.PutUtfString ("nameBot", botToRemove.Name);
		this.CallExtension("removeBotRequest", obj);
	}

	public void CheckBoxWaiting (int idBoxWaiting)
	{
		SFSObject obj = new SFSObject ();
		obj.PutInt ("boxWaitingId", idBoxWaiting);
		this.CallExtension( "checkBoxWaiting", obj );
	}

	/// <summary>
	/// Reads "opponents", "user" and "idBoxWaiting" from the event's params object, then makes the
	/// same choice as the string overload.
	/// </summary>
	public void SendBot (SFSArgs a)
	{
		SFSObject _params = a.args["params"] as SFSObject;
		string opponents = _params.GetUtfString("opponents");
		string bot = _params.GetUtfString("user");
		int idBoxWaiting = _params.GetInt("idBoxWaiting");
		// An empty bot, or a bot already listed as a whole comma-delimited entry, needs a backend
		// lookup. For example, opponents ",12,34," with bot "34" matches ",34,", while bot "3"
		// does not match.
		if (string.IsNullOrEmpty(bot) || opponents.Contains("," + bot + ",")) 
		{
			// Asks the backend for one opponent, passing the current opponents string, and uses
			// the first id in the response's "opponents" list.
			BackendMethods.GetOpponents(opponents, 1, (bool success, BackendResponse response) => 
	        {
				List<object> opponentsInfo = (List<object>)response.Response["opponents"];
				int opponent = (int)opponentsInfo [0];
				GetNewNPC (opponent, type_NPC.bot, idBoxWaiting);
			});

		} else 
		{
			// Otherwise the bot string itself is the user id, and Convert.ToInt32 throws
			// FormatException on non-numeric text.
			GetNewNPC (Convert.ToInt32 (bot), type_NPC.bot, idBoxWaiting);
		}

	}

	/// <summary>
	/// Takes the values directly instead of reading event params; the default empty bot always
	/// leads to the backend lookup.
	/// </summary>
	public void SendBot (string opponents_, int idBoxWaiting, string bot = "")
	{
		if (string.IsNullOrEmpty(bot) || opponents_.Contains("," + bot + ",")) 
		{
			BackendMethods.GetOpponents(opponents_, 1, (bool success, BackendResponse response) => 
			{
				List<object> opponentsInfo = (List<object>)response.Response["opponents"];
				int opponent = (int)opponentsInfo [0];
				GetNewNPC (opponent, type_NPC.bot, idBoxWaiting);
			});

		} else 
		{
			
            GetNewNPC (Convert.ToInt32 (bot), type_NPC.bot, idBoxWaiting);
		}
	}

	/// <summary>
	/// Users the ready to play.
	/// </summary>
	/// <param name="ready">If set to <c>true</c> ready.</param>
	public void UserReadyToPlay (bool ready = true)
	{
		SFSObject obj = new SFSObject ();
		// Sending false uses the same "readyRequest" command to report not ready.
		obj.PutBool("value",ready);
		this.CallExtension( "readyRequest", obj );
	}

	/// <summary>
	/// The defaults, an empty name and box id -1, are sent unchanged.
	/// </summary>
	public void AddBot (string nameBot = "", int boxWaitingId = -1)
	{
		SFSObject obj = new SFSObject ();
		obj.PutUtfString ("nameBot", nameBot);
		obj.PutInt ("boxWaitingId", boxWaitingId);
		this.CallExtension ("addBotRequest", obj);
	}       

	/// <summary>
	/// Logs in to the backend as the robot account in the current language, and on success builds a
	/// ROBOT from the returned user id with no waiting box (-1).
	/// </summary>
	public void SendROBOT (SFSArgs a)
	{
		SFSObject _params = a.args["params"] as SFSObject;

		int userIdOld = _params.GetInt("userIdOld");
		//+//del robot original
		BackendMethods.DoLogin("ROBOT","ROBOT_PASSWORD_PLACEHOLDER", CyteTec.Localization.Localization.instance.currentLanguage, (bool result, BackendResponse datos) => 
		{
			if(result)
			{
				int _userId = (int)datos.Response["userId"];//del robot nuevo
				GetNewNPC(_userId, type_NPC.ROBOT);
			}
		});
	}

	public void SendPingRequest ()
	{
		this.CallExtension("pingRequest", null);
	}

	/// <summary>
	/// Fetches the user's profile with achievement data for experience_DominoFun, builds the player
	/// payload and sends it. When the lookup fails, nothing is sent and onDone is not called.
	/// </summary>
	private void GetNewNPC (int userId, type_NPC type, int idBoxWaiting = -1, Action<bool> onDone = null)
	{
		string Id = GameInfoBehaviour.GetId ("experience_DominoFun").ToString ();

		BackendMethods3.GetUserInfo (userId, 1, Id, "achievement", AlbeRixConfig.GameName, (bool success, BackendResponse response) => 
		{
			if(success)
			{
				// Missing profile fields fall back to empty strings.
				string urlAvatar = SecureDictionaryAccesor.GetValue<string>(response.Response, "avatar", string.Empty);
				string userName = SecureDictionaryAccesor.GetValue<string>(response.Response, "username", string.Empty);
				string mail = SecureDictionaryAccesor.GetValue<string>(response.Response, "mail", string.Empty);
				string gender = SecureDictionaryAccesor.GetValue<string>(response.Response, "gender", string.Empty);
				string language = SecureDictionaryAccesor.GetValue<string>(response.Response, "language", string.Empty);
				string country = SecureDictionaryAccesor.GetValue<string>(response.Response, "country", string.Empty);
				string flag = FenroRel.GetFlagUrl(country);
				// The experience value is read from the key "<id>/amount"; for example an id of 7
				// gives "7/amount", and a missing key gives 0.
				string expIndex = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetId("experience_DominoFun") + "/amount";
				int totalExperience = SecureDictionaryAccesor.GetValue<int>(response.Response, expIndex, 0);
				float points = FenroRel.GetLevel(totalExperience);

				SFSObject obj = new SFSObject ();
				obj.PutInt ("id", userId);
				obj.PutInt ("userId", userId);
				obj.PutUtfString ("URLavatar", urlAvatar);
				obj.PutUtfString ("userName", userName);
				obj.PutUtfString ("mail", mail);
				obj.PutUtfString ("gender", gender);
				obj.PutUtfString ("language", language);
				obj.PutUtfString ("country", country);
				obj.PutUtfString ("flag", flag);
				// Convert.ToInt32 rounds the float level to the nearest integer, with halves going
				// to even: 3.7 becomes 4 and 2.5 becomes 2.
				obj.PutInt ("points", Convert.ToInt32(points));
				obj.PutInt ("idBoxWaiting", idBoxWaiting);

				// The enum has only these two values, so each successful lookup sends exactly one
				// command.
				switch(type)
				{
				case type_NPC.bot:
					this.CallExtension ("sendBot", obj);
					break;
				case type_NPC.ROBOT:
					this.CallExtension ("sendROBOT", obj);
					break;				
				}
				
				if (onDone != null)
					onDone (success);
			}

		});
	}

	/// <summary>
	/// Sends the move.
	/// </summary>
	/// <param name="action">Action.</param>
	/// <param name="playerId">Player identifier.</param>
	/// <param name="pieceId">Piece identifier.</param>
	/// <param name="wayPosition">Way position.</param>
	public void SendMove (string action, int playerId, int pieceId, WayBehaviour.wayPosition_t wayPosition, bool forceMove = false)
	{
		SFSObject obj = new SFSObject ();
		obj.PutInt("playerId",playerId);
		obj.PutUtfString ("action", action);
		obj.PutInt("pieceId",pieceId);
		// The enum value travels as its name string.
		obj.PutUtfString("wayPosition", wayPosition.ToString());
		obj.PutBool("forceMove",forceMove);	
		this.CallExtension( "moveRequest", obj );
	}

	/// <summary>
	/// Lost the moves request.
	/// </summary>
	/// <param name="movesReceived">Moves received.</param>
	public void LostMovesRequest (int movesReceived)
	{
		SFSObject _data = new SFSObject ();
		_data.PutInt ("lastMoveReceived", movesReceived);
		this.CallExtension("lostMovesRequest", _data);
	}

	void CallExtension (string message, SFSObject obj)
	{
		// Every request targets sfsClient.room; start and ping pass null instead of a params
		// object.
		sfsClient.CallExtension (message, obj, sfsClient.room, false);
	}



}
