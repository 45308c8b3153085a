/*
 * Shows one friend row: avatar, name, level, flag, online state and an icon for the game the
 * friend played last. A parent popup creates it through NewInstance, which sets the user id, info
 * and parent before Start runs. Start subscribes to online and offline events, and OnDestroy
 * unsubscribes. LoadInfo fills the row from the stored user info and the current online-user list,
 * and the event handlers reload it when this friend connects or leaves. Row actions open the last
 * game's URL, open the friend's profile, start a private chat through the parent's buddies
 * component, or remove the friendship and ask the parent to reload its list.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using CyteTec.Localization;
using CyteTec.Textures;
using CyteTec.Application;
using NvIFacebook;

public class FriendStatusItem : MonoBehaviour {
	
	private int mUserId;
	private Sfs2X.Entities.User mUser;
	private UserInfo mUserInfo;
	/// <summary>
	/// Mirrors whether an online user was found for mUserId; set by LoadInfo and by the two Update
	/// methods.
	/// </summary>
	private bool mbConnected;
	/// <summary>
	/// Redirect URL of the friend's last played game, empty until the games list reply finds a
	/// match.
	/// </summary>
	private string mLastGameURL;
	
	//UI
	public UITexture mAvatarTexture;
	public UITexture mGameTexture;
	public UILabel mUserNameLabel;
	public UILabel mUserLevelLabel;
	public UITexture mFlagTexture;
	public GameObject mConnectedOn;
	public GameObject mConnectedOff;
	public UILabel mTorosLabel;
	public GameObject mPlayGameButtonGO;

	/// <summary>
	/// Popup that created this row; used to reach the buddies chat and to reload the list after a
	/// delete.
	/// </summary>
	private FriendsManagerPopup mParent;
	
	/// <summary>
	/// Loads the prefab named for the current screen orientation under Friends/ and sets its fields
	/// before Unity calls Start, so LoadInfo sees the id and info.
	/// </summary>
	public static GameObject NewInstance (int userId, 
	                                      UserInfo userInfo,
	                                      FriendsManagerPopup parent = null) {
		var behaviourName = "FriendStatusItem";
		var baseName = "Friends/";
		var objectName = baseName + AlbeRixConsts.
			GetObjectNameWithOrientation(behaviourName, 
			                                     PerpetuousObjectBehaviour.Instance.ConfigMenus.ScreenOrientation);
		var itemGO = Instantiate (Resources.Load (objectName)) as GameObject;
		
		var item = itemGO.GetComponent<FriendStatusItem>();
		item.mUserId = userId;
		item.mUserInfo = userInfo;
		item.mParent = parent;
		
		return itemGO;
	}
	
	void Awake(){
		// Each reference assigned in the Inspector is kept; only empty ones are looked up by child
		// path.
		if(mAvatarTexture == null){
			mAvatarTexture = transform.FindChild("Avatar/AvatarImg").GetComponent<UITexture>();
		}
		if(mGameTexture == null){
			mGameTexture = transform.FindChild("GamePlaying/GameTexture").GetComponent<UITexture>();
		}
		if(mUserNameLabel == null){
			mUserNameLabel = transform.FindChild("Avatar/Name").GetComponent<UILabel>();
		}
		if(mUserLevelLabel == null){
			mUserLevelLabel = transform.FindChild("Avatar/Level").GetComponent<UILabel>();
		}
		if(mFlagTexture == null){
			mFlagTexture = transform.FindChild("Avatar/CountryFlag").GetComponent<UITexture>();
		}
		if(mConnectedOn == null){
			mConnectedOn = transform.FindChild("Avatar/ConnectedPanel/Status/Online").gameObject;
		}
		if(mConnectedOff == null){
			mConnectedOff = transform.FindChild("Avatar/ConnectedPanel/Status/Offline").gameObject;
		}
		if(mTorosLabel == null){
			mTorosLabel = transform.FindChild("TorosSend/Toros").GetComponent<UILabel>();
		}
		if(mPlayGameButtonGO == null){
			mPlayGameButtonGO = transform.FindChild("GamePlaying/PlayButton").gameObject;
		}
	}
	
	void Start () {
		if (OnlineUsersBehaviour.Instance != null) {
			OnlineUsersBehaviour.Instance.onUserConnected += OnUserConnected;
			OnlineUsersBehaviour.Instance.onUserDisconnected += OnUserDisconnected;
		}
		LoadInfo ();
		if (mbConnected) {
			UpdateUserConnected();
		} else {
			UpdateUserDisconnected();
		}
	}

	//Evitar memory leaks
	void OnDestroy(){
		if (OnlineUsersBehaviour.Instance != null) {
			OnlineUsersBehaviour.Instance.onUserConnected -= OnUserConnected;
			OnlineUsersBehaviour.Instance.onUserDisconnected -= OnUserDisconnected;
		}
	}
	
	void LoadInfo () {
		var avatarUrl = String.Empty;
		var flagUrl = String.Empty;
		var gameTexture = String.Empty;
		// The points entry is found by the points object's id turned to a string, and the cast to
		// a dictionary with an int "amount" throws if the entry has another shape.
		var userInfoData = (Dictionary<string, object>) mUserInfo.GetValue(
			PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetId(AlbeRixConfig.ProgIdPoints).ToString()
		);
		var points = (int) userInfoData["amount"];
		mUser = HUDBehaviour.Instance.OnlineUsers.GetOnlineUser(mUserId);
		// The friend counts as connected only if the online-user list currently holds their id.
		mbConnected = !(mUser == null);
		
		mUserNameLabel.text = mUserInfo.GetValue("username").ToString();
		mUserLevelLabel.text = "Nivel".LocalizeMod(1, FenroRel.GetLevel(points).ToString("0"));
		avatarUrl = mUserInfo.GetValue("avatar").ToString();
		flagUrl = FenroRel.GetFlagUrl(mUserInfo.GetValue("country") as string);
		
		Texture2DCached.NewInstance(null, true).CacheUrl(avatarUrl, (Texture texture) => {
			if(texture != null){
				// Passes x 0, y at half the height, the full width and half the height; a 100 by
				// 100 avatar gives 0, 50, 100, 50.
				var avatarClip = Texture2DCached.ClipTexture((Texture2D)texture, 
				                                             0, (int) (texture.height * 0.5f), 
				                                             texture.width, (int) (texture.height * 0.5f));
				mAvatarTexture.mainTexture = avatarClip;
			}
		});
		
		Texture2DCached.NewInstance(null, true).CacheUrl(flagUrl, (Texture texture) => {
			if(texture != null){
				mFlagTexture.mainTexture = texture;
			}
		});

		var store = ConfigAsset.Instance.GetValue<string> ("Store", null);
		// Each game record keys its redirect URL by store, for example "URLRedirect_web" when the
		// Store setting is "web".
		var URLRedirect = "URLRedirect_" + store;

		var lastPlayedGame = mUserInfo.GetLastPlayedGame();
		// A friend with no recorded last game gets the current game's icon and URL.
		lastPlayedGame = String.IsNullOrEmpty(lastPlayedGame) ? AlbeRixConfig.GameName : lastPlayedGame;
		BackendMethods3.GetAllGames (AlbeRixConfig.Community,
		                        (bool result, BackendResponse message) => {
			if(result){
				List<object> dataList = new List<object>();
				dataList = ((List<object>) message.Response["games"]);
				foreach(object dataObject in dataList){				
					var game = (Dictionary<string, object>) dataObject;
					if (game["name"].ToString().Equals(lastPlayedGame)) {
						mLastGameURL = game[URLRedirect].ToString();
						gameTexture = game["iconURL"].ToString();
						// The icon is loaded through the Texture2DCached component on the game
						// texture object, and the callback here does nothing.
						mGameTexture.gameObject.GetComponent<Texture2DCached>().CacheUrl(gameTexture, (Texture texture) => {
						});
						break;
					}
				}
			}
		});
	}
	
	void OnUserConnected (Sfs2X.Entities.User user) {
		// Users without a "userId" variable give an empty id and are ignored; otherwise the int id
		// is compared as text with mUserId.
		var userId = user.ContainsVariable("userId") ? 
			user.GetVariable("userId").GetIntValue().ToString() : String.Empty;
		if (!String.IsNullOrEmpty(userId) && userId.Equals(mUserId.ToString())) {
			mUser = user;
			// Info is fetched again from the backend before the row is redrawn, so the level and
			// last game are current when the friend comes online.
			UpdateUserInfo(() => {
				LoadInfo ();
				UpdateUserConnected ();
			});
		}
	}
	
	void OnUserDisconnected (Sfs2X.Entities.User user) {
		var userId = user.ContainsVariable("userId") ? 
			user.GetVariable("userId").GetIntValue().ToString() : String.Empty;
		if (!String.IsNullOrEmpty(userId) && userId.Equals(mUserId.ToString())) {
			mUser = null;
			// LoadInfo still checks the online list, so UpdateUserDisconnected runs after it to
			// make the row show offline.
			LoadInfo();
			UpdateUserDisconnected();
		}
	}
	
	void UpdateUserInfo (Action onDone = null) {
		mUserInfo.LoadInfoAndObjects(mUserId, 
		                             AlbeRixConfig.GameName, 
		                             AlbeRixConfig.ProgIdPoints, 
		                             NvIFacebook.NvIFacebook.instance.AppId, 
		                             "achievement", 
		                             (bool ok) => {
			if (onDone != null) {
				onDone.Invoke();
			}
		});
	}
	
	void UpdateUserConnected () {
		mConnectedOn.SetActive(true);
		mConnectedOff.SetActive(false);
		mbConnected = true;
	}
	
	void UpdateUserDisconnected () {
		mConnectedOn.SetActive(false);
		mConnectedOff.SetActive(true);
		mbConnected = false;
	}
	
	void PlayGame () {
		if (!String.IsNullOrEmpty(mLastGameURL)) {
			CyteTec.Application.Application.OpenURL(mLastGameURL, true);
		}
	}
	
	void VisitFriend () {
		PerpetuousObjectBehaviour.Instance.MenuController.GoToScreen("./FriendProfile");
		FriendProfileBehaviour.Instance.Show (this.mUserInfo);
	}
	
	void SendPrivateMessage () {
		// Needs both the flag and the online user object, which is set only while the friend is
		// online.
		if (mbConnected && mUser != null) {
			mParent.mBuddiesComponent.GoToPrivateChat(mUser);
		}
	}

	void DeleteFriend(){
		var account = PerpetuousObjectBehaviour.Instance.Account;
		var gameInfo = PerpetuousObjectBehaviour.Instance.GameInfo;
		BackendMethods.FriendshipRemove (account.UserId, mUserId, (bool result, BackendResponse message) => {
			if(result){
				// The local limited_friends amount goes down by one, for example 3 becomes 2, with
				// -1 used as the stored amount when none is recorded; the result of the backend
				// use notice is ignored.
				account.SetUserObjectAmount("limited_friends", 
				                      	    account.GetUserObjectAmount("limited_friends", -1) - 1);
				BackendMethods3.NotifyObjectUse3 (
					gameInfo.GameObjects.GetId("limited_friends"),
					ConsecutionMotiveNegativeV3.use, 
					account.UserId, AlbeRixConfig.GameName,
					AlbeRixConfig.GameName, 1,
					(bool ok, BackendResponse response) => {});
			} else {
				MessagePopupPredefined.ShowNeedConnection(null);
			}
			// The parent list is reloaded whether the removal succeeded or failed.
			if (mParent != null) {
				mParent.ReloadFriendsList ();
			}
		});
	}
}
