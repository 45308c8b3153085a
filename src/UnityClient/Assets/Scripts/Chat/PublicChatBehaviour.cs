/*
 * Runs the public room chat on top of ChatBehaviour. It subscribes to SmartFoxServer events on
 * SfsClient, turns each incoming public message into a chat entry, and sends filtered text from
 * the input field. For other users, the sender's points are first requested from the backend so
 * their level can be shown, and their entry is added only when that reply arrives. Entering a room
 * with a different name clears the chat and the silenced users. Users entering or leaving the room
 * switch the State of their existing entries.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Sfs2X.Util;
using Sfs2X.Entities.Variables;
using Sfs2X.Entities;

public class PublicChatBehaviour : ChatBehaviour
{
	/// <summary>
	/// Preview label found under the parent object. It is cleared on every new message and only
	/// refilled while the chat can't be seen.
	/// </summary>
	private UILabel lastMessage;
	/// <summary>
	/// Compared in HandleSFS_onEnteredRoom so that re-entering the same room keeps the history.
	/// </summary>
	private string mLastJoinedRoom = string.Empty;
	
	protected override void PublicChatInit()
	{
	}
	
	/// <summary>
	/// Builds either the own-message or the other-user prefab under chatTable, names it from Count,
	/// and updates the unread state. Avatar and country only feed the other-user entry.
	/// </summary>
	public override void AddMessage(User user, int userId, string name, int level, string message, bool isMe = false, string avatar = null, string country = null)
	{
		GameObject chatItem;
		
		// Show message
		if (isMe)
		{
			chatItem = ChatEntryMineBehaviour.InstantiateNew(message, gameObject, chatTable.transform);
		}
		else
		{
			chatItem = ChatEntryTheirsBehaviour.InstantiateNew(user, userId, name, level, message, avatar, country, gameObject, chatTable.transform);
		}
		
		// Remove chat item UIPanel because when scrolling the items with the mouse it moves the complete list instead of only the item
		UIPanel chatItemPanel = chatItem.transform.GetComponent<UIPanel>();
		UnityEngine.Object.Destroy(chatItemPanel);
		
		// Zero padding keeps string order equal to arrival order: Count 7 gives "00007_ChatItem"
		// and 12 gives "00012_ChatItem", so 7 sorts first.
		chatItem.name = Count.ToString().PadLeft(5, '0') + "_ChatItem";
		Count++;
		
		// Cleared first so that an open chat never keeps showing an older preview.
		RemoveLastMessage();
		
		// A message counts as unread when this object is inactive or the chat controller is not
		// deployed. Only then does the preview show "name:message".
		if (!gameObject.activeInHierarchy || !ChatControllerBehaviour.Instance.IsDeployed)
		{
			NumNotRead = NumNotRead + 1;
			lastMessage.text = name + ":" + message;
		}
		
		// Repositioning waits for the end of the frame through a coroutine, and Unity can only
		// start coroutines on an active object.
		if (gameObject.activeInHierarchy)
		{
			StartCoroutine(RepositionAtEndOfFrame());
		}
	}
	
	/// <summary>
	/// Each handler added here is removed again in ReleaseEventListeners, so both lists must change
	/// together.
	/// </summary>
	protected override void RegisterEventListeners()
	{
		SfsClient.onPublicMessage += HandleSFS_onPublicMessage;
		SfsClient.onEnteredRoom += HandleSFS_onEnteredRoom;
		SfsClient.onUserEntersRoom += OnUserEntersRoom;
		SfsClient.onUserExitsRoom += OnUserExitsRoom;
	}
	
	protected override void GetSceneReferences()
	{
		// Chat in itself
		lastMessage = transform.parent.FindChild("LastMessage/textLastMessage").GetComponent<UILabel>();
		// Paths are relative to this object and must match the prefab hierarchy; FindChild returns
		// null for a path that doesn't exist.
		chatPanel   = transform.FindChild("PanelAnchor/ChatGridPanel").GetComponent<UIDraggablePanel>();
		chatTable   = transform.FindChild("PanelAnchor/ChatGridPanel/ChatTable").gameObject;
		input       = transform.FindChild("UpperPanel/chatInput").GetComponent<UIInput>();
		clippingBG  = transform.FindChild("BackgroundPanel/ClippingBG").transform;
		upperPanel  = transform.FindChild("UpperPanel").transform;
		
		// Panel MoreInfo
		
		if (moreInfoBehaviour == null)
		{
			// Looked up only when not assigned in the inspector. A MoreInfoPanel without
			// MoreInfoBehaviour ends in ArgumentNullException.
			moreInfoBehaviour = transform.Find("MoreInfoPanel").GetComponent<MoreInfoBehaviour>();
			
			if (moreInfoBehaviour == null)
			{
				throw new ArgumentNullException("moreInfoBehaviour");
			}
		}
	}
	
	/******************
	 * EVENT HANDLERS *
	 ******************/
	
	// SMARTFOXSERVER
	
	private void HandleSFS_onPublicMessage(object _sender, SFSArgs e)
	{
		// The userId user variable, not the SFS id, is what silencedUsers is keyed on. Silenced
		// senders are dropped before any other work.
		SFSUser sender = e.args["sender"] as SFSUser;
		int userId = sender.GetVariable("userId").GetIntValue();
		bool isSilenced = silencedUsers.Contains(userId);
		if (!isSilenced)
		{
			string message = e.args["obj"] as string;
			
			// get the name
			string userName = null;
			
			// Display name falls back in order: username, then name, then fbFirstName, then the
			// SFS login Name.
			if (sender.ContainsVariable("username"))
			{
				userName = sender.GetVariable("username").GetStringValue();
			}
			else if (sender.ContainsVariable("name"))
			{
				userName = sender.GetVariable("name").GetStringValue();
			}
			else if (sender.ContainsVariable("fbFirstName"))
			{
				userName = sender.GetVariable("fbFirstName").GetStringValue();
			}
			else
			{
				userName = sender.Name;
			}
			
			// get the data necessary for the details
			string avatarURL = sender.ContainsVariable("avatar") ? sender.GetVariable("avatar").GetStringValue() : string.Empty;
			// Missing avatar or country variables become empty strings rather than null.
			string country   = sender.ContainsVariable("country") ? sender.GetVariable("country").GetStringValue() : string.Empty;
			
			// get the user level
			int points = 0;
			int level  = 0;
			
			// Get the level
			if (sender.IsItMe)
			{
				// Own messages take the level from the local account's points, so no backend call
				// is made and the entry is added at once.
				points = PerpetuousObjectBehaviour.Instance.Account.Points;
				level = (int) FenroRel.GetLevel(points);
				AddMessage(sender, userId, userName, level, message, sender.IsItMe, avatarURL, country);
			}
			else
			{
				// Other senders are looked up by userId for the points game object. The entry is
				// only added inside the callback, which captures message, name, avatar and
				// country.
				BackendMethods3.GetUserInfo(userId, 1,
					PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetId(AlbeRixConfig.ProgIdPoints).ToString(),
					null, AlbeRixConfig.GameName,
					(result, response) =>
					{
						Dictionary<string, object> userObjects = response.Response;
						Dictionary<string, object> pointsInfo = userObjects[PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetId(AlbeRixConfig.ProgIdPoints).ToString()] as Dictionary<string, object>;
						
						// The reply maps the points object id to a dictionary whose "amount" holds
						// the points, and FenroRel.GetLevel converts those points into the level
						// shown.
						points = (int) pointsInfo["amount"];
						level  = (int) FenroRel.GetLevel(points);
						AddMessage(sender, userId, userName, level, message, sender.IsItMe, avatarURL, country);
					}
				);
			}
		}
	}
	
	/// <summary>
	/// Sets State true on every ChatEntryTheirsBehaviour whose UserId equals the joining user's
	/// Name parsed as an int.
	/// </summary>
	void OnUserEntersRoom(object _sender, SFSArgs e)
	{
		foreach (Transform child in chatTable.transform)
		{
			User userInRoom = e.args["user"] as User;
			
			if (child.GetComponent<ChatEntryTheirsBehaviour>() != null && child.GetComponent<ChatEntryTheirsBehaviour>().UserId == int.Parse(userInRoom.Name))
			{
				child.GetComponent<ChatEntryTheirsBehaviour>().State = true;
			}
		}
	}
	
	/// <summary>
	/// Mirror of OnUserEntersRoom: entries of the leaving user get State false.
	/// </summary>
	void OnUserExitsRoom(object sender, SFSArgs e)
	{
		foreach (Transform child in chatTable.transform)
		{
			User userInRoom = e.args["user"] as User;
			
			if (child.GetComponent<ChatEntryTheirsBehaviour>() != null && child.GetComponent<ChatEntryTheirsBehaviour>().UserId == int.Parse(userInRoom.Name))
			{
				child.GetComponent<ChatEntryTheirsBehaviour>().State = false;
			}
		}
	}
	
	private void HandleSFS_onEnteredRoom(object _sender, SFSArgs e)
	{
		// A null room is ignored. Only a change of room name resets the silenced users and clears
		// the chat items.
		Room room = e.args["room"] as Room;
		
		if (room != null && mLastJoinedRoom != room.Name)
		{
			mLastJoinedRoom = room.Name;
			CleanSilencedUsers();
			CleanChatItems( () => {});
		}
	}
	
	protected override void Send()
	{
		// Symbols are stripped before the checks, so whitespace-only input sends nothing. The
		// input is cleared in every case.
		string text = NGUITools.StripSymbols(input.text);
		
		if (!string.IsNullOrEmpty(text) && text.Trim().Length > 0)
		{
			// Filter the text of bad words
			BlackList blackList = PerpetuousObjectBehaviour.Instance.GetComponent<BlackListBehaviour>().BlackList;
			
			// If the message contains bad words, do the chat with the replacement
			if (blackList.IsMatch(text))
			{
				// Each blacklist match is replaced with five asterisks before sending.
				text = blackList.ReplaceAll(text, "*****");
			}
			
			// Text is only sent in the JOINED state. Outside it, the text is dropped, but chatUsed
			// is still set to 1.
			if (SfsClient.State == SFS.SFSState.JOINED)
			{
				SfsClient.SendPublicMessage(text);
			}
			
			GameStats.Instance.Set("chatUsed", 1f);
		}
		
		input.text = string.Empty;
	}
	
	public override void ResizeChat()
	{
		// The anchor is updated by hand so upperPanel's position is current before it is read.
		upperPanel.GetComponent<UIAnchorRelativeOffsetInPixels>().Update();
		
		// Absolute value of upperPanel's y, so y = -40 gives a margin of 40.
		float margin = (upperPanel.localPosition.y > 0) ? upperPanel.localPosition.y : upperPanel.localPosition.y * -1;
		float height = clippingBG.localPosition.y;
		
		// Example: clippingBG y of 300, margin 40 and bottomMargin 20 give a height of 300 + 40 -
		// 20 = 320.
		height += margin - bottomMargin;

		clippingBG.localScale = new Vector3(clippingBG.localScale.x, height, clippingBG.localScale.z);
		// The clip keeps its width (z) and takes the new height, centred at 0,0. The panel's y and
		// z are then reset to 0 while its x is kept.
		chatPanel.panel.clipRange = new Vector4(0, 0, chatPanel.panel.clipRange.z, height);
		chatPanel.transform.localPosition = new Vector3(chatPanel.transform.localPosition.x, 0, 0);
	}
	
	protected override void ReleaseEventListeners()
	{
		// Guarded because SfsClient may be null by the time listeners are released.
		if (SfsClient != null)
		{
			SfsClient.onPublicMessage -= HandleSFS_onPublicMessage;
			SfsClient.onEnteredRoom -= HandleSFS_onEnteredRoom;
			SfsClient.onUserEntersRoom -= OnUserEntersRoom;
			SfsClient.onUserExitsRoom -= OnUserExitsRoom;
		}
	}
	
	void ShowMoreInfo(GameObject go)
	{
		// go is the clicked widget. The entry is searched for among its parents, and a click
		// outside any ChatEntryTheirsBehaviour does nothing.
		ChatEntryTheirsBehaviour item = NGUITools.FindInParents<ChatEntryTheirsBehaviour>(go);
		
		if (item != null)
		{
			bool isFriend = PerpetuousObjectBehaviour.Instance.Account.IsFriend(item.UserId);
			moreInfoBehaviour.Show(item.User, item.UserId, item.Name, go.transform.position, isFriend, true);
		}
	}
	
	public void RemoveLastMessage()
	{
		lastMessage.text = string.Empty;
	}
}
