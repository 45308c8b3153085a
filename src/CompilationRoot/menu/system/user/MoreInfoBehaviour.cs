/*
 * Drives a popup panel that shows a user's name and offers actions to view their profile, open a
 * private chat or send a friend request. Awake resolves any unassigned child objects by path under
 * "Root", Start finds the buddies component through the chat controller, and Show stores the user,
 * places the panel, activates the root and toggles the add-friend button. Every action hides the
 * root. Show must run before any action so that the stored user id, Sfs user and name are current.
 */
using UnityEngine;

public class MoreInfoBehaviour : MonoBehaviour
{
	/// <summary>
	/// Added to the panel's position after it is moved to the target point.
	/// </summary>
	public Vector2 offset = Vector2.zero;
	public GameObject root;
	public GameObject moreInfoGO;
	public GameObject blocker;
	private GameObject addFriendButton;
	public BuddiesBehaviour buddiesBehaviour;

	private UILabel nameLabel;

	private bool isFriend;
	
	private Sfs2X.Entities.User mSfsUser;
	private int mUserId;
	private string mName;
	private bool isShowed;


	/// <summary>
	/// References set in the inspector are kept; only null ones are looked up by path. The label
	/// and button are always found under moreInfoGO, so it needs children named "Name" (with a
	/// UILabel) and "AddFriendButton".
	/// </summary>
	void Awake()
	{
		if (root == null) {
			root = transform.Find ("Root").gameObject;
		}

		if (moreInfoGO == null) {
			moreInfoGO = transform.Find ("Root/MoreInfo").gameObject;
		}

		if (blocker == null) {
			blocker = transform.Find ("Root/Blocker").gameObject;
		}
		
		nameLabel = moreInfoGO.transform.FindChild("Name").GetComponent<UILabel>();
		addFriendButton = moreInfoGO.transform.FindChild("AddFriendButton").gameObject;
	}
	
	void Start()
	{
		// Start runs after Awake. The buddies component stays null when none is assigned and no
		// chat controller exists.
		if(buddiesBehaviour == null) {
			ChatControllerBehaviour chatController = PerpetuousObjectBehaviour.Instance.ChatController;
			if(null != chatController) {
				buddiesBehaviour = chatController.privateChatRootBehaviour.buddiesBehaviour;
			}
		}
	}
	
	/// <summary>
	/// The isFriend parameter shadows the field, so SetIsFriend stores it. The name is set before
	/// the panel is positioned and activated.
	/// </summary>
	public void Show(Sfs2X.Entities.User sfsUser, int userId, string userName, Vector3 position, bool isFriend, bool inClipping = true)
	{
		mSfsUser = sfsUser;
		mUserId = userId;
		Name = userName;
		
		SetMoreInfoPosition(position, inClipping);
		
		
		root.SetActive(true);
		isShowed = true;
		SetIsFriend(isFriend);
	}

	public void SetIsFriend(bool isFriend) {
		this.isFriend = isFriend;
		// The button is shown only when isFriend is false.
		addFriendButton.SetActive(!isFriend);
	}
	
	public void Hide()
	{
		root.SetActive(false);
		isShowed = false;
		
	}
	
	/// <summary>
	/// Write-only. It keeps mName for the friend request in AddFriend and updates the visible label
	/// at the same time.
	/// </summary>
	private string Name
	{
		set
		{
			mName = value;
			nameLabel.text =  value;
		}
	}
	
	
	
	private void SetMoreInfoPosition(Vector3 position, bool inClipping = true)
	{
		
		// Takes x and y from the target but keeps the panel's own z depth.
		Vector3 newPosition = new Vector3(position.x, position.y, moreInfoGO.transform.position.z);
		moreInfoGO.transform.position = newPosition;
		
		// With clipping, the offset is applied in local space after the world placement. For
		// example, an offset of (10, -5) shifts the local position by +10 on x and -5 on y.
		if(inClipping) {
			Vector3 pos = moreInfoGO.transform.localPosition;
			
			moreInfoGO.transform.localPosition = new Vector3(pos.x + offset.x, pos.y + offset.y, pos.z);
		} else {
			Vector3 pos = moreInfoGO.transform.position;
			moreInfoGO.transform.localPosition = new Vector3(pos.x + offset.x, pos.y + offset.y, pos.z);
		}
		
		// Moves the blocker to the world origin on x and y and keeps its z.
		blocker.transform.position = new Vector3(0, 0, blocker.transform.position.z);
	}
	
	private void ShowFriendProfile()
	{
		PerpetuousObjectBehaviour.Instance.MenuController.GoToScreen("./FriendProfile");
		// Uses the id and Sfs user stored by the latest Show.
		FriendProfileBehaviour.Instance.Show(mUserId, mSfsUser);
		Hide();
	}
	
	private void SilenceUser()
	{
		Hide();
	}
	
	private void PrivateMessage()
	{
		// A private chat opens only when an Sfs user was passed to Show. The panel hides either
		// way.
		if(mSfsUser != null) {
			buddiesBehaviour.GoToPrivateChat(mSfsUser);
		}
		Hide();
	}
	
	private void AddFriend()
	{
		// Hiding comes first, so the panel also closes when the anonymous check returns early.
		Hide();
		AccountBehaviour account = PerpetuousObjectBehaviour.Instance.Account;
		GameInfoBehaviour gameInfo = PerpetuousObjectBehaviour.Instance.GameInfo;

		// Anonymous sessions get the join prompt and send no request.
		if(Backend.instance.IsAnonymous()) {
			MessagePopupPredefined.ShowJoin(true);
			return;
		}

		string nick = account.GetValueAs<string>("username", null);
		BackendMethods.Friendship(account.UserId.ToString(), nick, AlbeRixConfig.Community,
		                          mUserId, mName, string.Empty,
		                          delegate(bool result, BackendResponse message) {
			// A true result with the message "Ok" opens the sent-request popup. A false result
			// shows the connection popup.
			if(result && message.Response["message"].ToString() == "Ok") {
				GameObject popup = PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("MessagePopup");
				popup.GetComponent<MessagePopupBehaviour> ().Show ("success", "solicitud_enviada",
				                                                   null, "Aceptar", null, null);
			} else if (result && message.Response["message"].ToString() != "Ok") {
								GameObject popup = PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("MessagePopup");
								popup.GetComponent<MessagePopupBehaviour> ().Show ("success", "solicitud_enviada",
				                                                   null, "Aceptar", null, null);
			} else {
				MessagePopupPredefined.ShowNeedConnection(null);
			}
		});
	}
}
