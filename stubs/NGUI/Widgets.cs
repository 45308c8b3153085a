// Stand-in for NGUI 2.x (Tasharen's UI plug-in for Unity, which no registry serves): the widgets, panels,
// root, atlas and camera that the game scripts use. Nothing is drawn: a widget's size is its transform's
// scale times its relativeSize, as in NGUI 2.x; text is measured by a plain rule (see UILabel).
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	[SerializeField] Color mColor = Color.white;
	[SerializeField] Pivot mPivot = Pivot.Center;
	[SerializeField] int mDepth;

	public Color color { get { return mColor; } set { mColor = value; } }
	public float alpha { get { return mColor.a; } set { mColor.a = value; } }
	public Pivot pivot { get { return mPivot; } set { mPivot = value; } }
	public int depth { get { return mDepth; } set { mDepth = value; } }
	public Transform cachedTransform { get { return transform; } }
	public virtual Texture mainTexture { get; set; }

	/// <summary>The widget's size in units of its transform's scale.</summary>
	public virtual Vector2 relativeSize { get { return Vector2.one; } }

	/// <summary>Where the pivot lies in the widget, as NGUIMath.GetPivotOffset: x in [-1, 0], y in [0, 1].</summary>
	public Vector2 pivotOffset
	{
		get
		{
			Vector2 v = Vector2.zero;
			if (mPivot == Pivot.Top || mPivot == Pivot.Center || mPivot == Pivot.Bottom) v.x = -0.5f;
			else if (mPivot == Pivot.TopRight || mPivot == Pivot.Right || mPivot == Pivot.BottomRight) v.x = -1f;
			if (mPivot == Pivot.Left || mPivot == Pivot.Center || mPivot == Pivot.Right) v.y = 0.5f;
			else if (mPivot == Pivot.BottomLeft || mPivot == Pivot.Bottom || mPivot == Pivot.BottomRight) v.y = 1f;
			return v;
		}
	}

	/// <summary>The widget's corners (min, max) in its own transform's space.</summary>
	internal void GetLocalCorners(out Vector3 min, out Vector3 max)
	{
		Vector2 size = relativeSize, o = pivotOffset;
		min = new Vector3(o.x * size.x, (o.y - 1f) * size.y, 0f);
		max = new Vector3((o.x + 1f) * size.x, o.y * size.y, 0f);
	}

	public virtual void MakePixelPerfect()
	{
		Transform t = transform;
		Vector3 p = t.localPosition, s = t.localScale;
		t.localPosition = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), p.z);
		t.localScale = new Vector3(Mathf.Round(s.x), Mathf.Round(s.y), 1f);
	}

	/// <summary>NGUI moves the widget to its new panel's draw calls; nothing is drawn here.</summary>
	public void ParentHasChanged() { }
}

public class UISprite : UIWidget
{
	public enum Type { Simple, Sliced, Tiled, Filled }

	public UIAtlas atlas;
	public string spriteName;
	public Type type = Type.Simple;
	[SerializeField] float mFillAmount = 1f;

	public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }

	/// <summary>Sizes the sprite to its atlas entry (when the atlas knows it), in whole pixels.</summary>
	public override void MakePixelPerfect()
	{
		UIAtlas.Sprite sp = atlas != null ? atlas.GetSprite(spriteName) : null;
		if (sp != null && type == Type.Simple) transform.localScale = new Vector3(sp.outer.width, sp.outer.height, 1f);
		base.MakePixelPerfect();
	}
}

public class UITexture : UIWidget
{
	public override void MakePixelPerfect()
	{
		Texture tex = mainTexture;
		if (tex != null) transform.localScale = new Vector3(tex.width, tex.height, 1f);
		base.MakePixelPerfect();
	}
}

/// <summary>A text widget. Measure: each character is half the font size wide, each line one font size
/// high (the transform's scale is the font size, as in NGUI 2.x); lines wrap at lineWidth pixels.</summary>
public class UILabel : UIWidget
{
	[SerializeField] string mText = "";
	public int lineWidth;

	public string text { get { return mText; } set { mText = value ?? ""; } }

	public override Vector2 relativeSize
	{
		get
		{
			int perLine = lineWidth > 0 ? Mathf.Max(1, (int)(lineWidth / (0.5f * Mathf.Max(1f, transform.localScale.x)))) : 0;
			int lines = 0, longest = 0;
			foreach (string line in NGUITools.StripSymbols(mText).Split('\n'))
			{
				int n = perLine > 0 ? Mathf.Max(1, (line.Length + perLine - 1) / perLine) : 1;
				lines += n;
				longest = Mathf.Max(longest, n > 1 ? perLine : line.Length);
			}
			return new Vector2(Mathf.Max(1, longest) * 0.5f, Mathf.Max(1, lines));
		}
	}
}

/// <summary>NGUI's draw call: only its clipping modes are used.</summary>
public class UIDrawCall : MonoBehaviour
{
	public enum Clipping { None, HardClip, AlphaClip, SoftClip }
}

public class UIPanel : MonoBehaviour
{
	public UIDrawCall.Clipping clipping = UIDrawCall.Clipping.None;
	/// <summary>Clip area: centre x, y and size z (width), w (height), in the panel's local units.</summary>
	public Vector4 clipRange;

	public Transform cachedTransform { get { return transform; } }

	/// <summary>Rebuilds the draw calls in NGUI; nothing is drawn here.</summary>
	public void Refresh() { }
}

/// <summary>The UI root: its scale is 2 / activeHeight, so that one unit below it is one pixel.</summary>
public class UIRoot : MonoBehaviour
{
	public enum Scaling { PixelPerfect, FixedSize, FixedSizeOnMobiles }

	public Scaling scalingStyle = Scaling.FixedSize;
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;

	public int activeHeight
	{
		get { return scalingStyle == Scaling.FixedSize ? manualHeight : Mathf.Clamp(Screen.height, minimumHeight, maximumHeight); }
	}

	void Awake() { Update(); }

	void Update()
	{
		float s = 2f / activeHeight;
		transform.localScale = new Vector3(s, s, s);
	}
}

/// <summary>A sprite atlas: the names and pixel sizes of its sprites; replacement points to another atlas.</summary>
public class UIAtlas : MonoBehaviour
{
	[System.Serializable]
	public class Sprite
	{
		public string name;
		public Rect outer;
	}

	public List<Sprite> spriteList = new List<Sprite>();
	public UIAtlas replacement;

	public Sprite GetSprite(string name)
	{
		if (replacement != null) return replacement.GetSprite(name);
		return spriteList.Find(s => s.name == name);
	}
}

/// <summary>NGUI's event camera: what the current touch is and what it hit.</summary>
public class UICamera : MonoBehaviour
{
	public enum ClickNotification { None, Always, BasedOnDelta }

	public class MouseOrTouch
	{
		public Vector2 pos;
		public ClickNotification clickNotification = ClickNotification.Always;
	}

	public static int currentTouchID = -1;
	public static Camera currentCamera;
	public static RaycastHit lastHit;
	public static MouseOrTouch currentTouch = new MouseOrTouch();
}
