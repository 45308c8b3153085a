using UnityEngine;

/// <summary>
/// A text drawn by several labels (the text and its shadow or outline copies): setting it sets all the
/// UILabels of this object and its children.
/// </summary>
public class MultiLabel : MonoBehaviour
{
	string mText = string.Empty;

	public string text
	{
		get { return mText; }
		set
		{
			mText = value;
			foreach (UILabel label in GetComponentsInChildren<UILabel>(true)) label.text = value;
		}
	}
}
