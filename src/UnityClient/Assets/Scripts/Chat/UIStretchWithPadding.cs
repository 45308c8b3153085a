/*
 * Each frame, sets this object's x and/or y local scale, as style selects, to the container
 * widget's size times relativeSize, less the padding on that axis; z is kept, and nothing happens
 * when style is None or no container is set.
 */
using UnityEngine;

/// <summary>
/// Stretches this object to the size of widgetContainer (times relativeSize), less the padding,
/// like NGUI's UIStretch.
/// </summary>
[ExecuteInEditMode]
public class UIStretchWithPadding : MonoBehaviour
{
	public enum Style
	{
		None,
		Horizontal,
		Vertical,
		Both
	}

	public UIWidget widgetContainer;
	public Vector2 relativeSize = Vector2.one;
	public RectOffset padding = new RectOffset();
	public Style style = Style.Both;

	void Update ()
	{
		if (style == Style.None || widgetContainer == null) return;

		// The container's size is its relativeSize times its local scale: (1,1) scaled to
		// (400,300), with relativeSize (1,0.5) and padding 10 on each side, gives x = 400 - 20 =
		// 380 and y = 150 - 20 = 130.
		Vector3 size = Vector3.Scale(widgetContainer.relativeSize, widgetContainer.cachedTransform.localScale);
		Vector3 scale = transform.localScale;

		if (style == Style.Both || style == Style.Horizontal) scale.x = size.x * relativeSize.x - padding.left - padding.right;
		if (style == Style.Both || style == Style.Vertical) scale.y = size.y * relativeSize.y - padding.top - padding.bottom;

		// Only a changed scale is written back.
		if (transform.localScale != scale) transform.localScale = scale;
	}
}
