/*
 * One seat box in the waiting menu, either free with a placeholder name or holding a human SFS
 * user or a bot with a name and avatar. NewInstance loads the prefab, caches its child widgets
 * through Init and gives the box a fixed CreationId. NewUser and NewBotUser fill the box, and
 * Clean returns it to free. The owning menu reads IsFree, IsBot, SfsUser and CreationId to count
 * gamers and route server replies.
 */
using UnityEngine;


using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

using CyteTec.Localization;
using CyteTec;

public class WaitMenuUserBehaviour : MonoBehaviour
{
	private static string TAG = "WaitMenuUserBehaviour ";
	
	private static string PATH_PREFAB = "Gameplay/WaitMenuUser";

	private static string PATH_BACKGROUND_SPRITE = "Background";
	
    private static string PATH_NAME_LABEL = "Name";
	private static string PATH_AVATAR_TEXTURE = "Avatar";

    private const string DEFAULT_NAME = "????????????";

    private Sfs2X.Entities.SFSUser sfsUser;
    
    private bool isBot;
    private string name;
    private bool isFree;

    private UISprite background;
    
    private UILabel nameLabel;
    private UITexture avatar;

    private BoxCollider collider;

	/// <summary>
	/// Stays -1 until NewInstance assigns the box index.
	/// </summary>
	private int creationId = -1;

	public SFSUser SfsUser {
		get {
			return sfsUser;
		}
	}

    public bool IsBot
    {
        get
        {
            return isBot;
        }
    }
    
    public string Name
    {
        get
        {
            return name;
        }
        set
        {
            name = value;
            nameLabel.text = value;
        }
    }
    
    public bool IsFree
    {
        get
        {
            return isFree;
        }
    }

	public int CreationId {
		get {
			return creationId;
		}
	}
    
    
    public static WaitMenuUserBehaviour NewInstance(int id)
    {
        // Init must run before anything touches the name label or the avatar, which it caches.
        GameObject go = (GameObject)Instantiate(Resources.Load(PATH_PREFAB));

		WaitMenuUserBehaviour waitUser = go.GetComponent<WaitMenuUserBehaviour>();
        waitUser.Init();
		waitUser.creationId = id;        
        waitUser.isFree = true;

		return waitUser;
    }
    
    public void Init()
    {
        nameLabel = transform.FindChild(PATH_NAME_LABEL).GetComponent<UILabel>();

		avatar = transform.FindChild(PATH_AVATAR_TEXTURE).GetComponent<UITexture>();

        collider = GetComponent<BoxCollider>();

        isBot = false;
        ToggleButtonCollider(true);
    }

    public void NewBotUser(SFSObject obj, bool isBot=false)
    {
        // Bots have no SFS user, so lookups by user id never find this box.
        this.sfsUser = null;


		string userName = AccesorSFSObject.GetValueString(obj, "userName");
		string avatarURL = AccesorSFSObject.GetValueString(obj, "avatar");

		this.isBot = true;

		NewWaitingGamer(userName, avatarURL);
    }
    
    public void NewUser(SFSUser user, bool isBot=false)
    {
        // isBot is left as it is; after Init or Clean it is false.
        this.sfsUser = user;

		string userName = AccesorSFSUser.GetValueString(user, "username");
		string avatarURL = AccesorSFSUser.GetValueString(user, "avatar");

		NewWaitingGamer(userName, avatarURL);
    }

	/// <summary>
	/// Marks the box occupied, shows the name and avatar, and loads the texture asynchronously.
	/// </summary>
	void NewWaitingGamer(string name, string urlAvatar, bool isBot = false) {
        isFree = false;
        Name = name;
        nameLabel.text = Name;
		
		SetTextureAvatar(urlAvatar);

        avatar.gameObject.SetActive(true);

        ToggleButtonCollider(false);
    }
    
    public void Clean()
    {
        // The Name setter also restores the placeholder label text.
        Name = DEFAULT_NAME;
        sfsUser = null;
        isBot = false;

        isFree = true;

        avatar.gameObject.SetActive(false);

        ToggleButtonCollider(true);
    }


    public void DeleteUser()
    {
        
    }
    
    void ShowInfo()
	{
    }
    
    string GetState(bool wait)
    {
        return string.Empty;
    }
    
    void SetTextureAvatar(string url)
    {
        Texture2DCached tex = Texture2DCached.NewInstance(null, true);
        
		tex.TextureFromCacheUrl(url, delegate(Texture avatarTexture){
			
			if (null != avatarTexture) {
				// Shows a full-width, half-height region starting at mid-height; a null download
				// leaves the previous texture in place.
				avatar.mainTexture = Texture2DCached.ClipTexture((Texture2D)avatarTexture, 0, (int)(avatarTexture.height * 0.5f), avatarTexture.width, (int)(avatarTexture.height * 0.5f));
            }

        });
    }
    
    void OnSoundAvatarPlay(bool state)
    {
    }

	internal void ToggleButtonCollider (bool enable)
	{

	}
}
