/*
 * Builds one entry of an online-users list from a prefab loaded out of Resources. Either
 * NewInstance overload sets the user data and parent right after instantiation, and Awake finds
 * the child widgets. Start marks the entry disconnected and then reads that data into the widgets.
 * The name, avatar URL and country come from the string dictionary when one was given, otherwise
 * from the UserInfo object. The avatar and flag images arrive later through cache callbacks.
 */
using UnityEngine;
using Sfs2X.Entities;
using System.Collections.Generic;

public class OnlineUserItem : MonoBehaviour
{
	public const string USER_ITEM_NAME = "User_";
	
	public User User { get; private set; }
	public int UserId { get; private set; }
	public string UserNick { get; private set; }
	public UserInfo UserInfo { get; private set; }
	public Dictionary<string, string> userInfoDict { get; private set; }
	
	private UITexture mAvatarTexture;
	private UITexture mFlagTexture;
	private UISprite mConnectedSprite;
	private UILabel mNameLabel;
	
	public Color mConnectedColor;
	public Color mDisconnectedColor;
	
	private OnlineUsersBehaviour OnlineUsersParent;
	
	public static GameObject NewInstance(User sfsUser, int userId, UserInfo userInfo, OnlineUsersBehaviour parent = null)
	{
		GameObject newItem = Instantiate(Resources.Load("Friends/OnlineUserItem")) as GameObject;
		OnlineUserItem newItemScript = newItem.GetComponent<OnlineUserItem>();
		newItemScript.User = sfsUser;		
		newItemScript.UserId = userId;
		newItemScript.UserInfo = userInfo;
		newItemScript.OnlineUsersParent = parent;
		// The object is named from the prefix and id, so user 42 becomes "User_42".
		newItem.name = string.Format("{0}{1}",USER_ITEM_NAME , newItemScript.UserId.ToString());
		
		return newItem;
	}
	
	public static GameObject NewInstance(User sfsUser, Dictionary<string, string> userInfo, OnlineUsersBehaviour parent = null)
	{
		GameObject newItem = Instantiate(Resources.Load("Friends/OnlineUserItem")) as GameObject;
		OnlineUserItem newItemScript = newItem.GetComponent<OnlineUserItem>();
		newItemScript.User = sfsUser;
		// The dictionary must hold "userId" as a numeric string and must also hold "username". A
		// missing key or a non-numeric id throws here, before the object is returned.
		newItemScript.UserId = int.Parse(userInfo["userId"]);
		newItemScript.UserNick = userInfo["username"];
		newItemScript.userInfoDict = userInfo;
		newItemScript.OnlineUsersParent = parent;
		newItem.name = string.Format("{0}{1}",USER_ITEM_NAME , newItemScript.UserId.ToString());
		
		return newItem;
	}
	
	void Awake()
	{		
	    mAvatarTexture = transform.FindChild("Avatar/Icon").GetComponent<UITexture>();
		mFlagTexture = transform.FindChild("Avatar/Bandera").GetComponent<UITexture>();
		mConnectedSprite = transform.FindChild("Avatar/Connected").GetComponent<UISprite>();
		mNameLabel = transform.FindChild("Avatar/Name").GetComponent<UILabel>();
	}
	
	void Start()
	{
		// Each entry starts in the disconnected colour until a caller passes true.
		UpdateFriendStatus(false);
		LoadInfo();
	}
	
	public void UpdateFriendStatus(bool connected)
	{
		mConnectedSprite.color = connected ? mConnectedColor : mDisconnectedColor;
	}
	
	private void LoadInfo()
	{
		string avatarUrl = string.Empty;
		string flagUrl = string.Empty;
		
		// A dictionary, set only by the second overload, takes precedence; otherwise the UserInfo
		// from the first overload is read.
		if(userInfoDict != null) {
			avatarUrl = userInfoDict["avatar"];
			flagUrl = FenroRel.GetFlagUrl(userInfoDict["country"]);
			mNameLabel.text = userInfoDict["username"];
		} else {
			avatarUrl = (string)UserInfo.GetValue("avatar");
			flagUrl = FenroRel.GetFlagUrl((string)UserInfo.GetValue("country"));
			mNameLabel.text = UserInfo.GetValue("username").ToString();
		}
			
        var cacher = Texture2DCached.NewInstance(null, true);
        cacher.CacheUrl(avatarUrl, (Texture avatarTexture) => {
            // The callback can run after the widget is gone, so both the result and the target are
            // checked.
            if (avatarTexture != null && mAvatarTexture != null) {
                var size = mAvatarTexture.transform.localScale;
                // Keeps a full-width strip of half the height starting at the midpoint row, so a
                // 100x80 image yields 100x40 from row 40.
                var sprite = Texture2DCached.ClipTexture(avatarTexture as Texture2D, 0, (int)(avatarTexture.height * 0.5f), avatarTexture.width, (int)(avatarTexture.height * 0.5f));
                // Each factor shrinks only when the strip exceeds the widget's current scale, and
                // the smaller factor keeps the aspect ratio. A 50x50 widget and a 100x40 strip
                // give 0.5 and 1, so the result is 50x20.
                float escalaX = sprite.width > size.x ? size.x / sprite.width : 1f;
                float escalaY = sprite.height > size.y ? size.y / sprite.height : 1f;
                float escala = System.Math.Min(escalaX, escalaY);
                mAvatarTexture.mainTexture = sprite;
                mAvatarTexture.transform.localScale = new Vector2(sprite.width * escala, sprite.height * escala);
            }
        });
		
		Texture2DCached.NewInstance(null, true).CacheUrl(flagUrl, (Texture texture) => {
            if (texture != null && this != null) {
                mFlagTexture.mainTexture = texture;
            }
        });
	}
	
	private void OnDisable()
	{
		Destroy(this);
	}
	
	private void ShowPanelInfo()
	{  
		// Without a parent passed to NewInstance this does nothing.
		if(OnlineUsersParent != null)
		{
			OnlineUsersParent.ShowInfo(this);
		}
	}
}
