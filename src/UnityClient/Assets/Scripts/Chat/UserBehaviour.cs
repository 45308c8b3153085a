using UnityEngine;

public class UserBehaviour : MonoBehaviour
{
	//Components
	public UIStretchWithPadding outlineStretch;

	/// <summary>
	/// Sets the ClippingBG widget as the container of outlineStretch
	/// </summary>
	void Awake()
	{
		// This searches the whole scene; the first object named ClippingBG is used.
		UIWidget clippingBG = GameObject.Find("ClippingBG").GetComponent<UIWidget>();
		outlineStretch.widgetContainer = clippingBG;
	}
}
