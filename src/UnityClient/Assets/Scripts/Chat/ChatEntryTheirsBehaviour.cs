/*
 * Builds a chat row for another user's message from a prefab chosen by screen orientation. Awake
 * caches the child labels, textures and state objects, which InstantiateNew then fills; it also
 * points every UIButtonMessage at the chat object. Avatar and flag images load asynchronously
 * through Texture2DCached, and their callbacks check that the row still exists.
 */
using System;
using CyteTec.Localization;
using Sfs2X.Entities;
using UnityEngine;

/// <summary>
/// A row of a chat with another user's message (prefab "chat/ChatEntryTheirs"): name, level, text, avatar,
/// flag and whether the user is still in the room; its "InfoButton" asks the chat to ShowMoreInfo.
/// </summary>
public class ChatEntryTheirsBehaviour : MonoBehaviour
{
	const string prefab = "chat/ChatEntryTheirs";

	public float maxImagenWidth = 64f;
	public float maxImagenHeight = 64f;

	private UILabel nameLabel;
	private UILabel levelLabel;
	private UILabel messageLabel;
	private UITexture avatarTexture;
	private UITexture flagTexture;
	private GameObject connected;
	private GameObject disconnected;

	public User User { get; private set; }
	public int UserId { get; private set; }
	public string Name { get; private set; }

	/// <summary>
	/// Write-only: true shows Connected and hides Disconnected, and InstantiateNew sets it to true.
	/// </summary>
	public bool State
	{
		set
		{
			connected.SetActive(value);
			disconnected.SetActive(!value);
		}
	}

	void Awake()
	{
		nameLabel     = transform.Find("Name").GetComponent<UILabel>();
		levelLabel    = transform.Find("Level").GetComponent<UILabel>();
		messageLabel  = transform.Find("Message").GetComponent<UILabel>();
		avatarTexture = transform.Find("Avatar").GetComponent<UITexture>();
		flagTexture   = transform.Find("Flag").GetComponent<UITexture>();
		connected     = transform.Find("Connected").gameObject;
		disconnected  = transform.Find("Disconnected").gameObject;
	}

	public static GameObject InstantiateNew(User user, int userId, string name, int level, string message, string avatar, string country, GameObject chat, Transform parent)
	{
		string objectName = AlbeRixConsts.GetObjectNameWithOrientation(prefab, PerpetuousObjectBehaviour.Instance.ConfigMenus.ScreenOrientation);
		// The cached fields are used right after Instantiate. This relies on Awake having already
		// run, which Unity does for an active prefab.
		GameObject item = Instantiate(Resources.Load(objectName)) as GameObject;
		item.transform.parent = parent;
		// Position and scale are reset after parenting, so the row sits at its parent's origin
		// until the table repositions it.
		item.transform.localPosition = Vector3.zero;
		item.transform.localScale = Vector3.one;

		ChatEntryTheirsBehaviour entry = item.GetComponent<ChatEntryTheirsBehaviour>();
		entry.User = user;
		entry.UserId = userId;
		entry.Name = name;
		entry.nameLabel.text = name;
		entry.levelLabel.text = "Nivel".LocalizeMod(1, level.ToString());
		entry.messageLabel.text = message;
		entry.State = true;
		entry.SetAvatar(avatar);
		entry.SetFlag(country);
		foreach (UIButtonMessage button in item.GetComponentsInChildren<UIButtonMessage>(true))
		{
			// Button messages such as the InfoButton's go to the chat object passed in, not to the
			// row.
			button.target = chat;
		}
		return item;
	}

	private void SetAvatar(string url)
	{
		if (string.IsNullOrEmpty(url)) return;
		Texture2DCached.NewInstance(null, true).CacheUrl(url, texture =>
		{
			// Unity's overloaded equality makes this null once the row is destroyed, so a late
			// download is dropped.
			if (texture == null || this == null) return;
			// Half the texture's height is passed as both the offset and the size.
			Texture2D clipped = Texture2DCached.ClipTexture((Texture2D)texture, 0, (int)(texture.height * 0.5f), texture.width, (int)(texture.height * 0.5f));
			// Scale shrinks to fit the maximums without enlarging. For example, a 128x64 clip
			// gives min(64/128, 1) = 0.5, so the avatar becomes 64x32.
			float scale = Math.Min(clipped.width > maxImagenWidth ? maxImagenWidth / clipped.width : 1, clipped.height > maxImagenHeight ? maxImagenHeight / clipped.height : 1);
			avatarTexture.mainTexture = clipped;
			avatarTexture.transform.localScale = new Vector2(clipped.width * scale, clipped.height * scale);
		});
	}

	private void SetFlag(string country)
	{
		if (string.IsNullOrEmpty(country)) return;
		Texture2DCached.NewInstance(null, true).CacheUrl(FenroRel.GetFlagUrl(country), texture =>
		{
			if (texture != null && this != null) flagTexture.mainTexture = texture;
		});
	}
}
