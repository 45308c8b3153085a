using UnityEngine;

/// <summary>
/// A row of a chat with a message of mine (prefab "chat/ChatEntryMine"): the text in "Message".
/// </summary>
public class ChatEntryMineBehaviour : MonoBehaviour
{
	const string prefab = "chat/ChatEntryMine";

	private UILabel messageLabel;

	void Awake()
	{
		messageLabel = transform.Find("Message").GetComponent<UILabel>();
	}

	public static GameObject InstantiateNew(string message, GameObject chat, Transform parent)
	{
		string objectName = AlbeRixConsts.GetObjectNameWithOrientation(prefab, PerpetuousObjectBehaviour.Instance.ConfigMenus.ScreenOrientation);
		GameObject item = Instantiate(Resources.Load(objectName)) as GameObject;
		item.transform.parent = parent;
		item.transform.localPosition = Vector3.zero;
		item.transform.localScale = Vector3.one;
		item.GetComponent<ChatEntryMineBehaviour>().messageLabel.text = message;
		return item;
	}
}
