/*
 * Keeps a label and its container in step each Update, unless an Animation is playing. The label
 * wraps to the container's width less padding, and the container's height grows to fit the label's
 * text height plus padding, never below minHeight plus padding. Without widgetContainer nothing
 * happens.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UILabelStretchAndGrow : MonoBehaviour
{
	public UIWidget widgetContainer;
	public Vector2 relativeSize = Vector2.one;
	public RectOffset padding = new RectOffset();
	public int minHeight = 25;

	Animation mAnim;
	Rect mRect;

	UILabel __label;
	
	UILabel label
	{
		get
		{
			if(__label == null)
				__label = gameObject.GetComponent<UILabel>();
			return __label;
		}
	}

	void Awake ()
	{
		mAnim = animation;
		mRect = new Rect();
	}

	void Start ()
	{
	
	}
	
	void Update ()
	{
		if (mAnim != null && mAnim.isPlaying) 
			return;
		
		if (widgetContainer != null)
		{
			Transform wt = widgetContainer.cachedTransform;
			Vector3 lp = wt.localScale;
			Vector3 lc = wt.localPosition;
			Vector3 size = widgetContainer.relativeSize;
			Vector3 pivotOffset = widgetContainer.pivotOffset;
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
		// e.g. minHeight 25, padding 5 top and bottom, and label relative height 2 at scale 20
		// give max(35, 50) = 50.
		mRect.height = Mathf.Max(minHeight+padding.bottom + padding.top, label.relativeSize.y*transform.localScale.y + padding.bottom + padding.top);
		
		if(widgetContainer.transform.localScale.y != mRect.height)
		{
			// Only the y scale is written, and only when it differs.
			widgetContainer.transform.localScale = new Vector3(widgetContainer.transform.localScale.x, mRect.height,  widgetContainer.transform.localScale.z);
		}
		
		if(label.lineWidth != mRect.width)
		{
			label.lineWidth = Mathf.RoundToInt(mRect.width); 
		}
	}
}
