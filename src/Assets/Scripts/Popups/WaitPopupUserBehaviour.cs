/*
 * Shows one user's entry in the waiting popup: avatar, nickname and a ready or waiting state.
 * NewInstance loads the prefab, and Awake creates the UserInfo and caches the avatar icon. Init
 * then requests the user's data and fills in the avatar and nickname when the request returns.
 * UpdateUser later changes the state label, fades the entry while the user is waiting and plays a
 * sound when the user is ready.
 */
using UnityEngine;

using System;
using System.Linq;

using CyteTec.Localization;

public class WaitPopupUserBehaviour: MonoBehaviour
{
    /// <summary>
    /// Set to whichever instance woke most recently.
    /// </summary>
    private static WaitPopupUserBehaviour _instance;

    private UITexture textureIcon;

    public UserInfo userInfo { get; private set; }

	public static WaitPopupUserBehaviour instance {
		get {
			return _instance;
		}
	}
	
    public static WaitPopupUserBehaviour NewInstance(int userId)
    {
        GameObject go = (GameObject)Instantiate(Resources.Load("Gameplay/WaitPopupUser"));

        return go.GetComponent<WaitPopupUserBehaviour>();
    }

    public void Init( int id, bool state )
    {
        userInfo.LoadInfo3(id, PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetId("experience_DominoFun"), AlbeRixConfig.GameName, "experience_DominoFun", "achievement", BackendRankingPeriodType.global,
            delegate(bool result)
            {
				// The callback can arrive after the screen is gone, so it checks that gameplay is
				// alive, the wait menu exists and this object is not destroyed before touching any
				// widget.
				if (result && GameplayOnlineBehaviour.isAlive && null != WaitMenuBehaviour.instance && null != this) {
					

					Texture2DCached avatar = Texture2DCached.NewInstance(null, true);
                    avatar.TextureFromCacheUrl((string)userInfo.GetValue("avatar"), delegate(Texture avatarTexture)
                    {
						if (GameplayOnlineBehaviour.isAlive && null != avatarTexture) {
							Vector3 scale = textureIcon.transform.localScale;
							
							// Fits the texture inside the icon's current scale without enlarging
							// it; e.g. a 64x64 icon and a 128x64 texture give a factor of 0.5 and
							// a scale of 64x32.
							float xscale = avatarTexture.width > scale.x  ? scale.x / avatarTexture.width : 1;
							float yscale = avatarTexture.height > scale.y ? scale.y / avatarTexture.height : 1;
							float tmpFactorEscala = Math.Min(xscale, yscale);
							
							textureIcon.mainTexture = avatarTexture;
							
							textureIcon.transform.localScale = new Vector2(avatarTexture.width * tmpFactorEscala, avatarTexture.height * tmpFactorEscala);
						}
					});

					transform.FindChild("Nick").GetComponent<UILabel>().text = userInfo.GetValue("username").ToString();

				}
            });

        // The state label is set at once, before the user data arrives.
        transform.FindChild("State").GetComponent<UILabel>().text = GetState(state);
    }

    public void UpdateUser(int id, bool state)
    {
        transform.FindChild("State").GetComponent<UILabel>().text = GetState(state);
        SetAlpha(state);
        OnSoundAvatarPlay(state);
    }
    
    public void DeleteUser()
    {
        Destroy(gameObject);
    }

    void Awake()
    {
        _instance = this;
        userInfo = new UserInfo();
        textureIcon = transform.FindChild("Avatar/Icon").GetComponent<UITexture>();
    }

    void ShowInfo()
    {
        FriendProfileBehaviour.Instance.Show(userInfo);
    }

    string GetState(bool ready)
    {
        return ready ? Localization.Localize("Listo") : Localization.Localize("Espera");
    }

    void SetAlpha(bool state)
    {
        // Ready entries are fully opaque, and waiting ones are half transparent.
        float alpha = state ? 1f : 0.5f;
        Color color = new Color(1f, 1f, 1f, alpha);
        transform.FindChild("Avatar/Icon").GetComponent<UITexture>().alpha = alpha;
        transform.FindChild("Avatar/Avatar Background").GetComponent<UISprite>().alpha = alpha;
        transform.FindChild("Background").GetComponent<UISprite>().alpha = alpha;
    }
    
    void OnSoundAvatarPlay(bool state)
    {
        // Plays the avatar button's clip only when the user is ready.
        if (state)
        {
            UIButtonSound buttonSound = transform.FindChild("Avatar").GetComponent<UIButtonSound>();
            NGUITools.PlaySound(buttonSound.audioClip, buttonSound.volume, buttonSound.pitch);
        }
    }
}
