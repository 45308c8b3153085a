/*
 * Shows one player's avatar and name in a list item. Setting Id asks the backend for that user's
 * username and avatar and displays them. A negative Id clears the item, hiding the avatar and
 * turning the localized placeholder name back on. Awake fills any unassigned references from the
 * children "Name" and "Avatar" and throws if a component is missing. Start then sets Id to -1.
 */
using UnityEngine;
using System;
using CyteTecGUI.Localization;
using System.Collections.Generic;

public class PlayerItemBehaviour : MonoBehaviour 
{
    public UITexture avatar;
    public UILabel name;
    public UILocalize nameLocalize;

    private int mId;
    public float maxImagenWidth = 64.0f;
    public float maxImagenHeight = 64.0f;


    private void Awake()
    {
        if (name == null)
        {
            name = transform.Find("Name").GetComponent<UILabel>();

            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
        }

        if (avatar == null)
        {
            avatar = transform.Find("Avatar").GetComponent<UITexture>();

            if (avatar == null)
            {
                throw new ArgumentNullException("avatar");
            }
        }

        if (nameLocalize == null)
        {
            nameLocalize = transform.Find("Name").GetComponent<UILocalize>();

            if (nameLocalize == null)
            {
                throw new ArgumentNullException("nameLocalize");
            }
        }
    }

    void Start()
    {
        // mId starts at 0, so -1 counts as a change and SetInfo runs, leaving the item cleared. An
        // Id assigned before Start is overwritten here.
        Id = -1;
    }

    public int Id
    {
        get
        {
            return mId;
        }
        set
        {
            // Assigning the current id again does nothing, so no repeated backend request is made.
            if (mId != value)
            {
                mId = value;
                SetInfo();
            }
        }
    }

    private void SetInfo()
    {
        if (Id < 0)
        {
            SetAvatar(string.Empty);
            SetName(string.Empty);
        }
        else
        {
            // On a failed lookup the item keeps whatever it showed before.
            BackendMethods3.GetUserInfo( Id, 1, null, null, AlbeRixConfig.GameName, ( bool result, BackendResponse response ) =>
            {
                if ( result )
                {
                    Dictionary<string, object> dataUser = response.Response;
                    // A missing key throws KeyNotFoundException; a non-string value becomes null,
                    // which SetName and SetAvatar treat like empty.
                    string userName = dataUser[ "username" ] as string;
                    string avatarUrl = dataUser[ "avatar" ] as string;
                    SetAvatar( avatarUrl );
                    SetName( userName );
                }
            });
        }
    }

    private void SetAvatar(string avatarUrl)
    {
        if (string.IsNullOrEmpty(avatarUrl))
        {
			avatar.enabled = false;
        }
        else
        {
            Texture2DCached texture = Texture2DCached.NewInstance(null, true);

            // The callback runs when the texture is ready. The raw texture is assigned even when
            // null, but the widget is enabled only for a non-null texture.
            texture.CacheUrl(avatarUrl, (Texture tex) =>
		      {
			        avatar.mainTexture = tex;
			        if (tex != null)
			        {
				          // Keeps a full-width strip half the texture's height, offset by half the
				          // height.
				          Texture clipped = Texture2DCached.ClipTexture((Texture2D)tex, 0, (int)(tex.height * 0.5f), tex.width, (int)(tex.height * 0.5f));
				          // Each factor shrinks only an oversized side, and the smaller factor
				          // scales both sides, keeping the aspect ratio without enlarging. For
				          // example, a 128x64 clip with 64 limits gives factors 0.5 and 1, so the
				          // scale is 64x32.
				          float maxWidthFactor = clipped.width > maxImagenWidth ? maxImagenWidth / clipped.width : 1f;
				          float maxHeightFactor = clipped.height > maxImagenHeight ? maxImagenHeight / clipped.height : 1f;
				          float adaptationFactor = Math.Min(maxWidthFactor, maxHeightFactor);
				          avatar.mainTexture = clipped;
				          avatar.transform.localScale = new Vector2(clipped.width * adaptationFactor, clipped.height * adaptationFactor);
				          avatar.enabled = true;
			        }
		      });

        }
    }

    private void SetName(string userName)
    {
        if (string.IsNullOrEmpty(userName))
        {
            // With no name, UILocalize is enabled so the label shows its localized text; a real
            // name disables it so the localized text does not replace the name.
            nameLocalize.enabled = true;
        }
        else
        {
            nameLocalize.enabled = false;
            name.text = userName;
        }
    }
}
