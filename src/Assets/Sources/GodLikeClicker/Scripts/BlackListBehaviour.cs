using UnityEngine;

/// <summary>
/// The game's black list of words, read from Resources/BlackList (one word a line, "#" comments).
/// </summary>
public class BlackListBehaviour : MonoBehaviour
{
	public const string RESOURCE_NAME = "BlackList";

	public BlackList BlackList { get; private set; }

	void Awake()
	{
		TextAsset list = Resources.Load(RESOURCE_NAME) as TextAsset;
		BlackList = new BlackList(null != list ? list.text.Split('\n') : new string[0]);
	}
}
