using System;
using UnityEngine;
using System.Collections.Generic;

public class FriendRootBehaviour : MonoBehaviour
{
	public UserInfo userInfo            {get; private set; }
	public float    maxImagenWidth;
	public float    maxImagenHeight;
	
	public onFriendRemoved OnFriendRemoved;
	public delegate void onFriendRemoved();
	
	/// <summary>
	/// Returns null when the prefab fails to load or lacks this component; in the latter case the
	/// instance is destroyed.
	/// </summary>
	public static GameObject NewInstance(UserInfo userInfo)
	{
		GameObject item = Instantiate(Resources.Load("Achieve/FriendRoot")) as GameObject;
		
		if (item != null)
		{
			FriendRootBehaviour friendRoot = item.GetComponent<FriendRootBehaviour>();
			if (friendRoot != null)
			{
				friendRoot.userInfo = userInfo;
			}
			else
			{
				Destroy(item);
				item = null;
			}
		}
		
		return item;
	}

	/// <summary>
	/// Start runs after NewInstance has set userInfo. The points entry must exist, or the cast to
	/// int throws.
	/// </summary>
	void Start()
	{
		Dictionary<string, object> pointsInfo = (Dictionary<string, object>) userInfo.GetValue(PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetId(AlbeRixConfig.ProgIdPoints).ToString());

		// Data for the level
		string userName = null;
		// A missing username leaves the nick label with null text.
		userName = (userInfo.GetValue("username") != null)? (string) userInfo.GetValue("username") : null;
		int points     = (int) pointsInfo["amount"];
		
		// Get the level
		int level    = (int) FenroRel.GetLevel(points);
		
		// Data for the header
		string country   = null;
		string avatarURL = null;
		
		// Set the country
		country = (userInfo.GetValue("country") != null) ? (string) userInfo.GetValue("country") : null;
		
		// Get the avatar
		avatarURL = (userInfo.GetValue("avatar") != null) ? (string) userInfo.GetValue("avatar") : null;
		
		transform.FindChild("Friend/Avatar/Icon").GetComponent<Texture2DCached>().SetUrl(avatarURL, (avatarTexture) =>
		{
			
			if (avatarTexture != null)
			{
				// Texture contains the preview of the avatar, since now we force all avatars to contain the preview information
				Texture2D textureClipped = Texture2DCached.ClipTexture((Texture2D) avatarTexture, 0, (int)(avatarTexture.height * .5f), avatarTexture.width, (int)(avatarTexture.height * .5f));
				
				// Get the width and height scale to adapt the new image to the area it should be
				float widthScale  = textureClipped.width  > maxImagenWidth  ? maxImagenWidth  / textureClipped.width  : 1;
				// The scale only ever shrinks the image. For example, 80x40 with a 60x60 limit
				// gives min(0.75, 1) = 0.75, so 60x30.
				float heightScale = textureClipped.height > maxImagenHeight ? maxImagenHeight / textureClipped.height : 1;
				
				// Takes the minor length, so it wil always fit inside the limits
				float scale = Math.Min(widthScale, heightScale);
				
				transform.FindChild("Friend/Avatar/Icon").localScale = new Vector2(textureClipped.width * scale, textureClipped.height * scale);
				transform.FindChild("Friend/Avatar/Icon").GetComponent<UITexture>().mainTexture = textureClipped;
			}
		});
		
		
		// FLAGS
		string flagUrl = FenroRel.GetFlagUrl((string) userInfo.GetValue("country"));
		Transform flag = transform.FindChild("Friend/Avatar/Bandera");
		
		Texture2DCached.NewInstance(null, true).CacheUrl(flagUrl, texture =>
		{
			// This is Unity's destroyed-object check, since the root may be removed before the
			// flag arrives.
			if (texture != null && this != null)
			{
				flag.GetComponent<UITexture>().mainTexture = texture;
			}
		} );
		
		//Set level
        transform.FindChild("Friend/Level/Label").GetComponent<UILabel>().text = level.ToString();
		
		//Set nick
        transform.FindChild("Friend/Nick/Label").GetComponent<UILabel>().text = userName;
	}
	
	
	
	//COMPONENT
	void ShowFriendProfile()
	{
		//Go to the friend's profile
        PerpetuousObjectBehaviour.Instance.MenuController.GoToScreen("./FriendProfile");
		FriendProfileBehaviour.Instance.Show(userInfo.userId, null);
	}
	
	//Remove from the list in case somebody removes him
	void RemoveMyself(int idUser)
	{
		// Only the matching friend triggers a reload, and the reload rebuilds the whole friend
		// grid.
		if(userInfo.userId == idUser)
			AchievementsBehaviour.instance.RemoveFriend(gameObject);
	}
}
