/*
 * Each Update, unless an Animation is playing, fits the clip range of the UIPanel on this object
 * to a container rect on the axes chosen by style. The rect comes from panelContainer, using its
 * clip range or the whole screen centred on zero when it does not clip, or else from
 * widgetContainer's scaled size and pivot; with neither set nothing happens. Padding is subtracted
 * from the size and also sets the clip centre.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIPanelClipStretch : MonoBehaviour
{
	public enum Style
	{
		None,
		Horizontal,
		Vertical,
		Both
	}

	public UIWidget widgetContainer;
	public UIPanel panelContainer;
	public Vector2 relativeSize = Vector2.one;
	public RectOffset padding = new RectOffset();
	public Style style = Style.None;
	
	Transform mTrans;
	Animation mAnim;
	Rect mRect;
	
	void Awake ()
	{
		mAnim = animation;
		mRect = new Rect();
		mTrans = transform;
	}

	void Update ()
	{
		if (mAnim != null && mAnim.isPlaying) 
			return;
		
		if(style != Style.None)
		{
			if (panelContainer != null)
			{
				if (panelContainer.clipping == UIDrawCall.Clipping.None)
			    {
					mRect.xMin = -Screen.width * 0.5f;
					mRect.yMin = -Screen.height * 0.5f;
					mRect.xMax = -mRect.xMin;
					mRect.yMax = -mRect.yMin;
				}
				else
				{
					Vector4 cr = panelContainer.clipRange;
					mRect.x = cr.x - (cr.z * 0.5f);
					mRect.y = cr.y - (cr.w * 0.5f);
					mRect.width = cr.z;
					mRect.height = cr.w;
				}
			}
			else if (widgetContainer != null)
			{
				Transform wt = widgetContainer.cachedTransform;
				Vector3 lp = wt.localScale;
				Vector3 lc = wt.localPosition;
				Vector3 size = widgetContainer.relativeSize;
				Vector3 pivotOffset = widgetContainer.pivotOffset;
				// e.g. pivotOffset (0.5,0.5), relativeSize (1,1) and scale (200,100) give an
				// offset of (100, -50).
				pivotOffset.y -= 1f;
				pivotOffset.x *= widgetContainer.relativeSize.x * lp.x;
				pivotOffset.y *= widgetContainer.relativeSize.y * lp.y;
				mRect.x = lc.x + pivotOffset.x;
				mRect.y = lc.y + pivotOffset.y;
				mRect.width = size.x * lp.x;
				mRect.height = size.y * lp.y;
			}
			else return;
			
			mRect.width -= padding.left + padding.right;
			mRect.height -= padding.top + padding.bottom;
			
			UIPanel panel = gameObject.GetComponent<UIPanel>();
			// Axes outside style keep the panel's current values; the centre uses integer halves
			// of padding, e.g. left 10 and right 4 give x = 5 - 2 = 3.
			Vector4 clipRange = new Vector4(style == Style.Both || style == Style.Horizontal ? padding.left/2 - padding.right/2 : panel.clipRange.x, style == Style.Both || style == Style.Vertical ? padding.bottom/2 - padding.top/2 : panel.clipRange.y, style == Style.Both || style == Style.Horizontal ? mRect.width : panel.clipRange.z, style == Style.Both || style == Style.Vertical ? mRect.height : panel.clipRange.w);
			
			// Assigns only when width or height changed, so a change in centre alone is not
			// written.
			if(panel.clipRange.z != clipRange.z || panel.clipRange.w != clipRange.w)
			{
				panel.clipRange = clipRange;
			}
		}
	}
}
