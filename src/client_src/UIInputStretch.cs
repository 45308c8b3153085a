/*
 * Stretches an input field to a container rect each Update, skipped while an Animation plays: the
 * child Background sprite takes the fitted size, this object is moved by the padding, and the
 * child Label wraps to that width. The rect is taken from panelContainer or widgetContainer as in
 * UIPanelClipStretch, then scaled by relativeSize and reduced by padding. When size, position or
 * wrap width changed, the collider is rebuilt with NGUITools.AddWidgetCollider.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIInputStretch : MonoBehaviour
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
	public int labelPadding;
	
	Transform mTrans;
	Animation mAnim;
	Rect mRect;

	BoxCollider __boxCollider;
	
	UILabel __label;
	UISprite __sprite;
	
	/// <summary>
	/// Lookups are cached after the first access.
	/// </summary>
	BoxCollider boxCollider
	{
		get
		{
			if(__boxCollider == null)
				__boxCollider = gameObject.GetComponent<BoxCollider>();
			return __boxCollider;
		}
	}
	
	
	UILabel label
	{
		get
		{
			// Requires a child named Label carrying a UILabel; the Background lookup below
			// likewise needs a child with a UISprite.
			if(__label == null)
				__label = gameObject.transform.FindChild("Label").gameObject.GetComponent<UILabel>();
			return __label;
		}
	}
	
	UISprite sprite
	{
		get
		{
			if(__sprite == null)
				__sprite = gameObject.transform.FindChild("Background").gameObject.GetComponent<UISprite>();
			return __sprite;
		}
	}
	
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
				pivotOffset.y -= 1f;
				pivotOffset.x *= widgetContainer.relativeSize.x * lp.x;
				pivotOffset.y *= widgetContainer.relativeSize.y * lp.y;
				mRect.x = lc.x + pivotOffset.x;
				mRect.y = lc.y + pivotOffset.y;
				mRect.width = size.x * lp.x;
				mRect.height = size.y * lp.y;
			}
			else return;
			
		    // e.g. container width 400, relativeSize.x 0.5 and padding 10 on each side give 180.
		    mRect.width *= relativeSize.x;
			mRect.width -= padding.left + padding.right;
		    mRect.height *= relativeSize.y;
			mRect.height -= padding.bottom + padding.top;
			
			bool reposition = false;
			
			// Axes outside style keep the sprite's current scale; z is always kept.
			Vector3 scale = new Vector3(style == Style.Both || style == Style.Horizontal ? mRect.width :  sprite.gameObject.transform.localScale.x , style == Style.Both || style == Style.Vertical ? mRect.height : sprite.gameObject.transform.localScale.y, sprite.gameObject.transform.localScale.z);
			
			if(sprite.gameObject.transform.localScale != scale)
			{
				sprite.gameObject.transform.localScale = scale;
				reposition = true;
			}
			
			// Padding applies in full here, not halved: left 10 and right 4 put x at 6.
			Vector3 position = new Vector3(style == Style.Both || style == Style.Horizontal ? padding.left-padding.right : transform.localPosition.x, style == Style.Both || style == Style.Vertical ? padding.bottom-padding.top : transform.localPosition.y, transform.localPosition.z);
			
			if(transform.localPosition != position)
			{
				transform.localPosition = position;
				reposition = true;
			}
			
			if(label.lineWidth != scale.x)
			{
				// The wrap width is the sprite width less labelPadding, rounded to an int.
				label.lineWidth = Mathf.RoundToInt(scale.x-labelPadding); 
				reposition = true;
			}
			
			// Rebuilds the collider to match the new widget bounds only after one of the changes
			// above.
			if(reposition)
			{
				NGUITools.AddWidgetCollider(gameObject);
				reposition = false;
			}
		}
	}
}
