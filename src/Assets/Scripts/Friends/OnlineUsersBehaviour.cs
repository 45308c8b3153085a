/*
 * Keeps a grid of the users in the current multiplayer room in step with room events, and slides
 * the panel in and out. Events from the shared SFS client trigger either a full rebuild
 * (LoadOnlineUsers) or a single add or remove. For each user carrying a "userId" room variable,
 * the profile is fetched from the backend. Only when that reply arrives is a grid item created and
 * the user stored in mOnlineUsers under that id. Show and Hide tween between two positions fixed
 * in Awake, and the gameplay lock stops the panel from being hidden.
 */
using UnityEngine;
using Sfs2X;
using Sfs2X.Entities;
using System.Collections;
using System.Collections.Generic;

public class OnlineUsersBehaviour : MonoBehaviour 
{	
	public const string SHOW_TAB_SPRITE = "User_tab";
	public const string HIDE_TAB_SPRITE = "User_tab2";
	
	public UILabel numberOnlineUsers;
	public ChatControllerBehaviour chatController;
   	
	public GameObject mDeploySpriteON;
	public GameObject mDeploySpriteOFF;
		
	private UIGrid mGrid; 

	private SFS sfsClient;

	/// <summary>
	/// Caches the client from the persistent object on first use. While that object is missing it
	/// returns null and checks again on the next access.
	/// </summary>
	private SFS SfsClient
    {
        get { 
            if(this.sfsClient == null && PerpetuousObjectBehaviour.Instance != null){
                this.sfsClient = PerpetuousObjectBehaviour.Instance.SFSClient.SfsClient;
            }
            return this.sfsClient;
        }
    }

	private Transform friendsGrid;
	private Transform foregroundPanel;

	private bool deployed = true;
	private bool gameplayLocked = false;
	
	private Vector3 showPosition;
	private Vector3 hidePosition;
	
	private TweenPosition mTweenerPosition;

	/// <summary>
	/// Holds the users that have a grid item, keyed by their "userId" variable. Entries are added
	/// only when a backend reply creates the item, so this map is also the duplicate guard.
	/// </summary>
	private Dictionary<int, User> mOnlineUsers;
	
	/// <summary>
	/// Raised after a joining user's profile request is made, or after the local user's full
	/// reload; it does not wait for the backend reply.
	/// </summary>
	public OnUserConnected onUserConnected;
	public OnUserDisconnected onUserDisconnected;
	
	public delegate void OnUserConnected(User user);
	public delegate void OnUserDisconnected(User user);

	MoreInfoBehaviour moreInfoBehaviour;
	private static OnlineUsersBehaviour _instance;
	
	private GameInfoBehaviour GameInfo;
	
	public static OnlineUsersBehaviour Instance
	{
		get
		{
			return _instance;
		}
	}
	
	void Awake()
	{
        // The first instance becomes the singleton and resolves its children by path; any later
        // instance disables and destroys its own GameObject. Label and sprite references set in
        // the Inspector are kept, and path lookups only fill the ones left null.
        if(_instance == null){
			_instance = this;

            this.mGrid = transform.FindChild("UsersClippedPanel/UsersGrid").GetComponent<UIGrid>();
            this.friendsGrid = transform.FindChild("FriendsClippedPanel/FriendsGrid");
		
            this.moreInfoBehaviour = transform.Find("MoreInfoPanel").GetComponent<MoreInfoBehaviour>();

            this.mTweenerPosition = GetComponent<TweenPosition>();

            if(this.numberOnlineUsers == null){
                this.numberOnlineUsers = transform.FindChild("BackgroundPanel/OnlineInfo/Label").GetComponent<UILabel>();
            }
            if(this.mDeploySpriteON == null){
                this.mDeploySpriteON = transform.FindChild("BackgroundPanel/DeployButton/SpriteOn").gameObject;
            }
            if(this.mDeploySpriteOFF == null){
                this.mDeploySpriteOFF = transform.FindChild("BackgroundPanel/DeployButton/SpriteOff").gameObject;
            }
            if(this.chatController != null){
                this.chatController.UsersOnlinePosition = transform.localPosition;
            }

            this.mOnlineUsers = new Dictionary<int, User>();

            this.foregroundPanel = transform.FindChild("BackgroundPanel/ForegroundPanel");
            // Must come after foregroundPanel is found, because the hide offset is that panel's
            // height. It also records the current position as the shown position.
            SetOnlineUsersBarPositions();
            this.numberOnlineUsers.text = "0";

            // Requires PerpetuousObjectBehaviour.Instance to exist by the time Awake runs.
            this.GameInfo = PerpetuousObjectBehaviour.Instance.GameInfo;

        }
        else if(_instance != this){
            enabled = false;
            Destroy(gameObject);
        }
	}
	
	/// <summary>
	/// Handlers are attached only if the client is available at enable time. Otherwise nothing is
	/// subscribed and the panel is not shown.
	/// </summary>
	void OnEnable()
	{
		if(this.SfsClient != null)
		{
			this.SfsClient.onSFSStateChanged += OnSFSStateChanged;
			this.SfsClient.onUserEntersRoom += onUserEnters;
			this.SfsClient.onUserExitsRoom 	+= onUserExits;
			this.SfsClient.onEnteredRoom += onEnteredRoom;

            if(this.GameInfo != null)
            {
                this.GameInfo.onGameInfoStateUpdated += OnGameInfoStateUpdated;
            }

			this.Show();
		}
	}
	
	/// <summary>
	/// Detaches the same handlers and empties both the map and the grid, so a later enable starts
	/// from nothing. This cleanup is skipped when the client is null.
	/// </summary>
	void OnDisable()
	{
		if(this.SfsClient != null)
		{
			this.SfsClient.onSFSStateChanged -= OnSFSStateChanged;
			this.SfsClient.onUserEntersRoom -= onUserEnters;
			this.SfsClient.onUserExitsRoom 	-= onUserExits;
			this.SfsClient.onEnteredRoom -= onEnteredRoom;

            if(this.GameInfo != null)
            {
                this.GameInfo.onGameInfoStateUpdated -= OnGameInfoStateUpdated;
            }

			this.mOnlineUsers.Clear();
			this.RemoveUsers();
		}
	}
	
	/// <summary>
	/// The panel hides by moving up by the foreground panel's height. For example, a panel at
	/// (0,-200,0) with a foreground scale y of 300 gets a hide position of (0,100,0).
	/// </summary>
	private void SetOnlineUsersBarPositions()
	{
		float size = foregroundPanel.localScale.y;
	
		this.showPosition = transform.localPosition;
		this.hidePosition = transform.localPosition;
		hidePosition.y += size;
	}

    private void OnSFSStateChanged(SFS sfs, SFS.SFSState previousState)
    {
        // Only the transition into JOINED rebuilds the list; every other state change is ignored.
        if(sfs.State == SFS.SFSState.JOINED)
        {
            LoadOnlineUsers();
        }
    }

	private void OnGameInfoStateUpdated(GameInfoBehaviour gameInfo, GameInfoBehaviour.GameInfoState stateBefore)
	{
		// Can reload several times as the game info moves through its local, remote and loaded
		// states, but only while the client is joined.
		if(this.SfsClient.State == SFS.SFSState.JOINED) {
			if(gameInfo.State == GameInfoBehaviour.GameInfoState.LoadedLocal
				|| gameInfo.State == GameInfoBehaviour.GameInfoState.LoadedRemote
				|| gameInfo.State == GameInfoBehaviour.GameInfoState.Loaded)
			{
				LoadOnlineUsers();
			}
		}
	}
	
	/// <summary>
	/// The local user entered a room, so the whole list is rebuilt from the room before listeners
	/// are told about mySelf.
	/// </summary>
	private void onEnteredRoom(object sender, SFSArgs e)
	{
		User user = this.SfsClient.mySelf;

        LoadOnlineUsers();
		if(onUserConnected != null)
		{
			onUserConnected(user);
		}
	}
	
	/// <summary>
	/// A user may enter before their "userId" variable is set. The add waits for that variable, and
	/// a non-user argument is ignored.
	/// </summary>
	private void onUserEnters(object sender, SFSArgs e)
	{
		User user = e.args["user"] as SFSUser;
		Room room = e.args["room"] as SFSRoom;
		
		if(user != null)
		{
			// This callback also runs if the user leaves before the id appears. LoadOnlineUser
			// then skips that user, but onUserConnected still fires.
			StartCoroutine(WaitForUserId(user, room, () => {
                LoadOnlineUser(user);
				
				if(onUserConnected != null)
				{
					onUserConnected(user);
				}
			}));
		}
	}
	
	private void onUserExits(object sender, SFSArgs e)
	{
		User user = e.args["user"] as SFSUser;
		
		if(user != null)
		{
			RemoveUser(user);
			numberOnlineUsers.text = sfsClient.room.UserCount.ToString();
			
			if(onUserDisconnected != null)
			{
				onUserDisconnected(user);
			}
		}
	}
	
	/// <summary>
	/// Polls once a second until the user has "userId" or is no longer in the room, then calls
	/// onDone in either case. If the variable is already present, onDone runs at once inside
	/// StartCoroutine.
	/// </summary>
	private IEnumerator WaitForUserId(User user, Room room, System.Action onDone = null)
	{
		while(!user.ContainsVariable("userId") && user.IsJoinedInRoom(room))
		{
			yield return new WaitForSeconds(1.0f);
		}
		
		if(onDone != null)
			onDone();
	}
	
	private void LoadOnlineUsers()
	{
		// Clears the map and the grid, then refills both from the room's user list. Destroy is
		// deferred to the end of the frame, so the old children still exist while the callback
		// runs.
		this.mOnlineUsers.Clear();
		this.RemoveUsers(() => {
			if(this.sfsClient != null && this.sfsClient.room != null) {
				this.numberOnlineUsers.text = this.sfsClient.room.UserCount.ToString();
				
				foreach(User user in this.sfsClient.room.UserList) {
					this.LoadOnlineUser(user);
				}
			}
		});
	}
	
	private void LoadOnlineUser(User user)
	{
		// Users without an id are skipped, as are users already in the map. The requested fields
		// are the comma list "avatar,username,country".
		if(user.ContainsVariable("userId")) {
			int userId 	= user.GetVariable("userId").GetIntValue();

			// The key is added only on reply, so two calls made before any reply both send a
			// request; the reply handler's own key check keeps the item from being added twice.
			if(!this.mOnlineUsers.ContainsKey(userId)) {
				var data = new System.Text.StringBuilder();
				data.Append("avatar");
				data.Append(",");
				data.Append("username");
				data.Append(",");
				data.Append("country");
				
				GetUserOnlineInfo(userId, user, data);
				this.numberOnlineUsers.text = this.sfsClient.room.UserCount.ToString();
			}
		}
	}
	
	private void RemoveUser(User user)
	{
		if(user.ContainsVariable("userId")) {
			int userId = user.GetVariable("userId").GetIntValue();
			
			if(this.mOnlineUsers.ContainsKey(userId)) {
				// The item is matched by name, which is the item prefix followed by the id (for
				// example, the prefix plus "42").
				string userItemName = string.Format("{0}{1}",OnlineUserItem.USER_ITEM_NAME , userId.ToString()); 

				for(var i = 0; i < this.mGrid.transform.childCount; i++) {
					GameObject onlineUserItem 	= this.mGrid.transform.GetChild(i).gameObject;
					
					if(onlineUserItem.name.Equals(userItemName)) {
						Destroy(onlineUserItem);
						this.mOnlineUsers.Remove(userId);
                        
                        // The short delay lets the deferred Destroy finish, so the removed item no
                        // longer takes a slot when the grid lays out.
                        StartCoroutine(WaitForReposition(() => {
                            this.mGrid.repositionNow = true;
                            this.mGrid.Reposition();
                        }));

						break;
					}
				}
			}
		}	
	}
	
	/// <summary>
	/// Destroys every grid child, then calls onDone in the same frame.
	/// </summary>
	private void RemoveUsers(System.Action onDone = null)
	{
		for(var i = 0; i < this.mGrid.transform.childCount; i++) {
			Destroy(this.mGrid.transform.GetChild(i).gameObject);
		}
		if(onDone != null)
			onDone();
	}
	
	private void GetUserOnlineInfo(int userId, User userOnline, System.Text.StringBuilder data)
	{
		BackendMethods3.GetUserInfo(userId, data.ToString(), (ok, response) => {
			// Checks the key again because several requests for the same id may be pending. A
			// failed reply adds nothing, so that user stays missing until the next reload. Any
			// field absent from the reply becomes an empty string.
			if(ok && !this.mOnlineUsers.ContainsKey(userId)) {
				var dict = new Dictionary<string, string>();
				var avatar 	= response.Response.ContainsKey("avatar") ? response.Response["avatar"] as string : string.Empty;
				var username 	= response.Response.ContainsKey("username") ? response.Response["username"] as string : string.Empty;
				var country 	= response.Response.ContainsKey("country") ? response.Response["country"] as string : string.Empty;
				dict.Add("userId", userId.ToString());
				dict.Add("avatar", avatar);
				dict.Add("username", username);
				dict.Add("country", country);
				this.AddOnlineUser(userOnline, dict);
				this.mOnlineUsers.Add(userId, userOnline);
			}
		});
	}

	private void AddOnlineUser(User sfsUser, Dictionary<string, string> userInfo)
	{
		GameObject newItem = OnlineUserItem.NewInstance(sfsUser, userInfo, this);
		// The item is parented under the grid and reset to the local origin, identity rotation and
		// unit scale, so the grid alone decides its layout. Repositioning is delayed by 0.1 s.
		newItem.transform.parent = this.mGrid.transform;
		newItem.transform.localPosition = Vector3.zero;
		newItem.transform.localRotation = Quaternion.identity;
		newItem.transform.localScale = Vector3.one;

        StartCoroutine(WaitForReposition(() => {
            this.mGrid.repositionNow = true;
            this.mGrid.Reposition();
        }));
		
	}
	
	private void AddOnlineUser(User sfsUser, UserInfo userInfo)
	{
		// Places the item in the same way as the dictionary overload, but takes the id and fields
		// from a UserInfo.
		GameObject newItem = OnlineUserItem.NewInstance(sfsUser, userInfo.userId, userInfo, this);
		newItem.transform.parent = this.mGrid.transform;
		newItem.transform.localPosition = Vector3.zero;
		newItem.transform.localRotation = Quaternion.identity;
		newItem.transform.localScale = Vector3.one;

        StartCoroutine(WaitForReposition(() => {
            this.mGrid.repositionNow = true;
            this.mGrid.Reposition();
        }));	
	}

    private IEnumerator WaitForReposition(System.Action onDone = null)
    {
        yield return new WaitForSeconds(0.1f);
        
        if(onDone != null)
            onDone();
    }
	
	public void ShowInfo(UnityEngine.Object sender)
	{
		// The sender is a child of the item, and its parent holds the OnlineUserItem. The popup
		// appears at the clicked child's position. Clicking the local user's own entry does
		// nothing.
		var senderItem = sender as GameObject;
		var transform = senderItem.transform;
		senderItem = senderItem.transform.parent.gameObject;

		int userId 	= senderItem.GetComponent<OnlineUserItem>().UserId;
		var nick = senderItem.GetComponent<OnlineUserItem>().UserNick;
		bool isMyFriend = PerpetuousObjectBehaviour.Instance.Account.IsFriend(userId);
		User sfsUser = senderItem.GetComponent<OnlineUserItem>().User;
		
		if(userId != PerpetuousObjectBehaviour.Instance.Account.UserId)
		{
			this.moreInfoBehaviour.Show(sfsUser, userId, nick, transform.position, isMyFriend, true);
		}
	}

	/// <summary>
	/// Same as the overload above, but the item is passed directly and the popup uses the item's
	/// own position.
	/// </summary>
	public void ShowInfo(OnlineUserItem userItem)
	{
        var senderItem = userItem.gameObject;
		var transform = senderItem.transform;
		senderItem = senderItem.transform.parent.gameObject;

		int userId 	= userItem.UserId;
		var nick = userItem.UserNick;
		bool isMyFriend = PerpetuousObjectBehaviour.Instance.Account.IsFriend(userId);
		User sfsUser = userItem.User;
		
		if(userId != PerpetuousObjectBehaviour.Instance.Account.UserId)
		{
			this.moreInfoBehaviour.Show(sfsUser, userId, nick, transform.position, isMyFriend, true);
		}
	}

	/// <summary>
	/// Returns null for an id with no grid entry, including while its backend request is still
	/// pending.
	/// </summary>
	public User GetOnlineUser(int userId)
	{
		User user = null;
		this.mOnlineUsers.TryGetValue(userId, out user);
		return user;
	}

	public void OnDeployClick()
	{
		// Hiding is blocked while gameplay is locked. The chat goes full screen when the list
		// hides and returns to normal when the list shows.
		if(deployed)
		{
			if(!gameplayLocked)
			{
				this.Hide();

                if(chatController != null){
                    chatController.SetFullScreen(true);
                }
			}
		}
		else
		{
			Show();

            if(chatController != null){
                chatController.SetFullScreen(false);
            }
		}
	}
		
	private void Show()
	{
		deployed = true;
		mDeploySpriteON.SetActive(true);
		mDeploySpriteOFF.SetActive(false);

		// Starting the tween from the current position lets a toggle made mid-animation continue
		// from wherever the panel is.
		mTweenerPosition.from = transform.localPosition;
		mTweenerPosition.to = showPosition;
		UITweener.Begin<TweenPosition>(this.gameObject, mTweenerPosition.duration);
	}
	
	private void Hide()
	{
		deployed = false;
		mDeploySpriteON.SetActive(false);
		mDeploySpriteOFF.SetActive(true);
		
		mTweenerPosition.from = transform.localPosition;
		mTweenerPosition.to = hidePosition;
		UITweener.Begin<TweenPosition>(this.gameObject, mTweenerPosition.duration);
	}
	
	/// <summary>
	/// If the panel is hidden, locking forces it open; the lock then blocks hiding until
	/// GameplayUnlock is called.
	/// </summary>
	public void GameplayLock()
	{
		gameplayLocked = true;
		
		if(!deployed)
		{
			OnDeployClick();
		}
	}
	
	public void GameplayUnlock()
	{
		gameplayLocked = false;
	}
}
