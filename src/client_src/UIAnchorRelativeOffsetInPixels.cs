/*
 * Places this object at a chosen side, corner or the centre of a reference rectangle, moved by a
 * fraction of that rectangle's size and by pixel padding. The rectangle comes from the first one
 * set of the panel (its clip range, or the whole screen scaled by the UIRoot's active height when
 * it does not clip), the widget's scaled bounds, or the camera's pixel rectangle. Start finds the
 * root and camera and then runs Update once, and Update repeats the placement each frame.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIAnchorRelativeOffsetInPixels : MonoBehaviour
{
	public enum Side
	{
		BottomLeft,
		Left,
		TopLeft,
		Top,
		TopRight,
		Right,
		BottomRight,
		Bottom,
		Center
	}

	/// <summary>
	/// Set in Start: true only on the Windows player, web player or editor when the shader level is
	/// below 40.
	/// </summary>
	bool mNeedsHalfPixelOffset;

	public Camera  uiCamera;
	public UIWidget widgetContainer;
	public UIPanel panelContainer;
	
	Transform mTrans;
	Animation mAnim;
	Rect mRect;
	UIRoot mRoot;
	
	public Side side = Side.Center;
	public bool halfPixelOffset = true;
	
	public Vector2 relativeOffset = Vector2.zero;
	public RectOffset padding = new RectOffset();

    /// <summary>
    /// Local z saved in Start and written back after each move, so only x and y follow the anchor.
    /// </summary>
    private float initZ;
	void Awake ()
	{
		mTrans = transform;
		mAnim = animation;
		mRect = new Rect();
	}

	void Start ()
	{
		mRoot = NGUITools.FindInParents<UIRoot>(gameObject);
		mNeedsHalfPixelOffset = (Application.platform == RuntimePlatform.WindowsPlayer ||
			Application.platform == RuntimePlatform.WindowsWebPlayer ||
			Application.platform == RuntimePlatform.WindowsEditor);

		if (mNeedsHalfPixelOffset)
		{
			mNeedsHalfPixelOffset = (SystemInfo.graphicsShaderLevel < 40);
		}
		
		if (uiCamera == null) uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
        initZ = transform.localPosition.z;
		Update();
	}

	public void Update ()
	{
		// While an animation plays it owns the position, so anchoring is skipped.
		if (mAnim != null && mAnim.enabled && mAnim.isPlaying) return;
		bool useCamera = false;

		if (panelContainer != null)
		{
			if (panelContainer.clipping == UIDrawCall.Clipping.None)
			{
				// Example: activeHeight 720 and Screen.height 1080 give a ratio of about 0.333, so
				// a 1920-wide screen becomes x from -640 to 640 and y from -360 to 360.
				float ratio = (mRoot != null) ? (float)mRoot.activeHeight / Screen.height * 0.5f : 0.5f;
				mRect.xMin = -Screen.width * ratio;
				mRect.yMin = -Screen.height * ratio;
				mRect.xMax = -mRect.xMin;
				mRect.yMax = -mRect.yMin;
			}
			else
			{
				// The clip range holds the centre in x,y and the size in z,w; (0,0,200,100) gives
				// a rectangle from (-100,-50) that is 200 by 100.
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
			// Builds the rectangle in the widget parent's local space, from the pivot fractions
			// scaled by size and local scale; the parent transform is applied further down.
			pivotOffset.y -= 1f;
			pivotOffset.x *= widgetContainer.relativeSize.x * lp.x;
			pivotOffset.y *= widgetContainer.relativeSize.y * lp.y;
			mRect.x = lc.x + pivotOffset.x;
			mRect.y = lc.y + pivotOffset.y;
			mRect.width = size.x * lp.x;
			mRect.height = size.y * lp.y;
		}
		else if (uiCamera != null)
		{
			useCamera = true;
			mRect = uiCamera.pixelRect;
		}
		else return;
		
		float cx = (mRect.xMin + mRect.xMax) * 0.5f;
		float cy = (mRect.yMin + mRect.yMax) * 0.5f;
		Vector3 v = new Vector3(cx, cy, 0f);

		if (side != Side.Center)
		{
			if (side == Side.Right || side == Side.TopRight || side == Side.BottomRight) v.x = mRect.xMax;
			else if (side == Side.Top || side == Side.Center || side == Side.Bottom) v.x = cx;
			else v.x = mRect.xMin;
				
			if (side == Side.Top || side == Side.TopRight || side == Side.TopLeft) v.y = mRect.yMax;
			else if (side == Side.Left || side == Side.Center || side == Side.Right) v.y = cy;
			else v.y = mRect.yMin;
		}
		
		float width = mRect.width;
		float height = mRect.height;
		// Offsets are fractions of the rectangle: 0.1 on a width of 800 adds 80.
		v.x += relativeOffset.x * width;
		v.y += relativeOffset.y * height;
		
		// Left and bottom padding push right and up, right and top padding push left and down.
		v.x -= (float)padding.right;
		v.x += (float)padding.left;
		v.y -= (float)padding.top;
		v.y += (float)padding.bottom;

		if (useCamera)
		{
			if (uiCamera.orthographic)
			{
				// Rounds to whole screen pixels before the optional half-pixel shift.
				v.x = Mathf.Round(v.x);
				v.y = Mathf.Round(v.y);
				
				if (halfPixelOffset && mNeedsHalfPixelOffset)
				{
					v.x -= 0.5f;
					v.y += 0.5f;
				}			
			}
			
			// Keeps the object's current depth from the camera so ScreenToWorldPoint leaves its
			// distance unchanged.
			v.z = uiCamera.WorldToScreenPoint(mTrans.position).z;
			v = uiCamera.ScreenToWorldPoint(v);
		}
		else
		{
			v.x = Mathf.Round(v.x);
			v.y = Mathf.Round(v.y);
 
			if (panelContainer != null)
			{
				// The rectangle is in the panel's local space, so it is converted to world space
				// here.
				v = panelContainer.cachedTransform.TransformPoint(v);
			}
			else if (widgetContainer != null)
			{
				Transform wp = widgetContainer.cachedTransform.parent;

				if (wp != null)
				{
					v = wp.TransformPoint(v);
				}
			}
			
			v.z = mTrans.position.z;
		}

		// Writes only on change, then restores the saved local z.
		if (mTrans.position != v) 
		{
			mTrans.position = v;
            transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, initZ);
		}
	}
}
