using System;
using System.Collections.Generic;
using Sfs2X.Entities;
using UnityEngine;

/// <summary>
/// This class is the user item which will be shown in buddylist or chatinvite
/// </summary>
public class UserItem : MonoBehaviour
{
	//This components
	public  User              User             { get; private set; }
	/// <summary>
	/// These setters write straight into widgets found in Awake, so they work only after Awake has
	/// run.
	/// </summary>
	private string            Name             { set { userName.text = value; } }
	private string            Level            { set { level.text = value; } }
	private string            AvatarURL        { set 
		{
			// The callback runs once the download finishes. A null texture leaves the avatar
			// hidden.
			Texture2DCached.NewInstance(null, true).CacheUrl(value, texture =>
			{
				userAvatar.mainTexture = texture;
				
				// Some images are longer than normal, so the actions to recorte it are done here
				if (texture != null)
				{
					// Texture contains the preview of the avatar, since now we force all avatars to contain the preview information
					Texture2D textureClipped = Texture2DCached.ClipTexture((Texture2D) texture, 0, (int)(texture.height * 0.5f), texture.width, (int)(texture.height * 0.5f));
					
					// Get the width and height scale to adapt the new image to the area it should be
					float widthScale  = textureClipped.width  > maxImagenWidth  ? maxImagenWidth  / textureClipped.width  : 1;
					// The scale only ever shrinks the image. For example, a 200x100 clip with a
					// 100x100 limit gives a scale of min(0.5, 1) = 0.5, so 100x50.
					float heightScale = textureClipped.height > maxImagenHeight ? maxImagenHeight / textureClipped.height : 1;
					
					// Takes the minor length, so it wil always fit inside the limits
					float scale = Math.Min(widthScale, heightScale);
					
					userAvatar.mainTexture = textureClipped;
					userAvatar.transform.localScale = new Vector2(textureClipped.width * scale, textureClipped.height * scale);
					userAvatar.enabled = true;
				}
			} );
		}
	}
	private string            Country          { set 
		{
			string flagUrl = FenroRel.GetFlagUrl(value);
			
			Texture2DCached.NewInstance(null, true).CacheUrl(flagUrl, texture =>
			{
				// This is Unity's destroyed-object check, since the item may be gone before the
				// flag arrives.
				if (texture != null && this != null)
				{
					userFlag.mainTexture = texture;
					userFlag.enabled = true;
				}
			} );
		}
	}
	private string            State            { set { this.state.spriteName = value; } }
	private UILabel           userName;
	private UILabel           level;
	private UITexture         userAvatar;
	private UITexture         userFlag;
	private UISprite          state;
	public  float             maxImagenWidth;
	public  float             maxImagenHeight;
	public  BuddiesBehaviour  BuddiesController { get; private set; }

	void Awake()
	{
		userName   = transform.Find("Name").GetComponent<UILabel>();
		userAvatar = transform.Find("Avatar").GetComponent<UITexture>();
		userFlag   = transform.Find("Flag").GetComponent<UITexture>();
		level      = transform.Find("Level").GetComponent<UILabel>();
		state      = transform.Find("State").GetComponent<UISprite>();
	}
	
	/// <summary>
	/// Returns null if the prefab cannot be loaded. Instantiate has already run Awake, so the
	/// setters below can reach their widgets.
	/// </summary>
	public static GameObject InstantiateNew(User user, BuddiesBehaviour buddiesBehaviour)
	{
		GameObject item = null;
		
		// Load item
		item = Instantiate(Resources.Load("chat/UserItem")) as GameObject;
		
		if (item != null)
		{
			UserItem userComponent = item.GetComponent<UserItem>();
			userComponent.User = user;
			// The user must carry a "username" variable.
			userComponent.Name = user.GetVariable("username").GetStringValue();
			
			// Data for the level
			int userId = user.ContainsVariable("userId") ? user.GetVariable("userId").GetIntValue() : -1;
			
			// Get the level
			BackendMethods3.GetUserInfo(userId, 1,
					PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetId(AlbeRixConfig.ProgIdPoints).ToString(),
					null, AlbeRixConfig.GameName,
					(result, response) =>
					{
						// The level label stays unset if the lookup fails.
						if (result == true)
						{
							Dictionary<string, object> userObjects = response.Response;
							Dictionary<string, object> pointsInfo = userObjects[PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetId(AlbeRixConfig.ProgIdPoints).ToString()] as Dictionary<string, object>;
							
							int points = (int) pointsInfo["amount"];
							userComponent.Level = FenroRel.GetLevel(points).ToString("0");
						}
					}
			);
			
			userComponent.AvatarURL = user.ContainsVariable("avatar") ? user.GetVariable("avatar").GetStringValue() : string.Empty;
			userComponent.Country   = user.ContainsVariable("country") ? user.GetVariable("country").GetStringValue() : string.Empty;
			userComponent.BuddiesController = buddiesBehaviour;
		}
		
		return item;
	}
	
	private void AddBuddy()
	{
	}
}
