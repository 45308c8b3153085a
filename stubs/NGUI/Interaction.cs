// Stand-in for NGUI 2.x (Tasharen's UI plug-in for Unity, which no registry serves): buttons, checkboxes,
// inputs, sliders, grids, tables and draggable panels, keeping their state and reacting to NGUI's
// messages (OnClick, OnDrag) as NGUI 2.x does. UICheckbox has the game maker's extra sound fields and
// UIDraggablePanel the maker's static onScrollIsActived event.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	/// <summary>A button is enabled while its collider is; disabling turns the collider off.</summary>
	public bool isEnabled
	{
		get { Collider col = collider; return col != null && col.enabled; }
		set { Collider col = collider; if (col != null) col.enabled = value; }
	}
}

public class UIButtonMessage : MonoBehaviour
{
	public enum Trigger { OnClick, OnMouseOver, OnMouseOut, OnPress, OnRelease, OnDoubleClick }

	public GameObject target;
	public string functionName;
	public Trigger trigger = Trigger.OnClick;
	public bool includeChildren;

	void OnClick() { if (enabled && trigger == Trigger.OnClick) Send(); }
	void OnDoubleClick() { if (enabled && trigger == Trigger.OnDoubleClick) Send(); }
	void OnHover(bool isOver)
	{
		if (enabled && (isOver && trigger == Trigger.OnMouseOver || !isOver && trigger == Trigger.OnMouseOut)) Send();
	}
	void OnPress(bool isPressed)
	{
		if (enabled && (isPressed && trigger == Trigger.OnPress || !isPressed && trigger == Trigger.OnRelease)) Send();
	}

	/// <summary>Sends functionName, with this button as its argument, to the target (or this object).</summary>
	void Send()
	{
		if (string.IsNullOrEmpty(functionName)) return;
		if (target == null) target = gameObject;
		if (!includeChildren) { target.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver); return; }
		foreach (Transform t in target.GetComponentsInChildren<Transform>())
			t.gameObject.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}

public class UIButtonSound : MonoBehaviour
{
	public AudioClip audioClip;
	public float volume = 1f;
	public float pitch = 1f;

	void OnClick() { if (enabled) NGUITools.PlaySound(audioClip, volume, pitch); }
}

public class UICheckbox : MonoBehaviour
{
	public delegate void OnStateChange(bool state);

	/// <summary>The checkbox that is notifying (set while onStateChange and the message run).</summary>
	public static UICheckbox current;

	public UISprite checkSprite;
	public bool startsChecked = true;
	public Transform radioButtonRoot;
	public bool optionCanBeNone;
	public GameObject eventReceiver;
	public string functionName = "OnActivate";
	public OnStateChange onStateChange;

	// The maker's extra fields: a sound for checking and one for unchecking.
	public AudioClip checkedClip, uncheckedClip;
	public float checkedVolume = 1f, uncheckedVolume = 1f;
	public float checkedPitch = 1f, uncheckedPitch = 1f;

	bool mChecked = true;
	bool mStarted;

	public bool isChecked
	{
		get { return mChecked; }
		set { if (radioButtonRoot == null || value || optionCanBeNone || !mStarted) Set(value); }
	}

	void Awake() { if (checkSprite != null) checkSprite.alpha = startsChecked ? 1f : 0f; }

	void Start()
	{
		if (eventReceiver == null) eventReceiver = gameObject;
		mChecked = !startsChecked;
		mStarted = true;
		Set(startsChecked);
	}

	void OnClick()
	{
		if (!enabled) return;
		bool was = mChecked;
		isChecked = !isChecked;
		if (mChecked != was) NGUITools.PlaySound(mChecked ? checkedClip : uncheckedClip, mChecked ? checkedVolume : uncheckedVolume, mChecked ? checkedPitch : uncheckedPitch);
	}

	void Set(bool state)
	{
		if (!mStarted)
		{
			mChecked = startsChecked = state;
			if (checkSprite != null) checkSprite.alpha = state ? 1f : 0f;
			return;
		}
		if (mChecked == state) return;
		if (radioButtonRoot != null && state)
		{
			foreach (UICheckbox cb in radioButtonRoot.GetComponentsInChildren<UICheckbox>(true))
				if (cb != this && cb.radioButtonRoot == radioButtonRoot) cb.Set(false);
		}
		mChecked = state;
		if (checkSprite != null) checkSprite.alpha = state ? 1f : 0f;
		UICheckbox previous = current;
		current = this;
		if (onStateChange != null) onStateChange(mChecked);
		if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
			eventReceiver.SendMessage(functionName, mChecked, SendMessageOptions.DontRequireReceiver);
		current = previous;
	}
}

public class UIInput : MonoBehaviour
{
	public UILabel label;

	string mText = "";
	string mDefaultText;

	/// <summary>The typed text; the label shows it, or the label's first text when empty.</summary>
	public string text
	{
		get { Init(); return mText; }
		set
		{
			Init();
			mText = value ?? "";
			if (label != null) label.text = mText.Length == 0 ? mDefaultText : mText;
		}
	}

	public string defaultText { get { Init(); return mDefaultText; } set { Init(); mDefaultText = value; if (mText.Length == 0 && label != null) label.text = value; } }

	void Init()
	{
		if (mDefaultText != null) return;
		if (label == null) label = GetComponentInChildren<UILabel>();
		mDefaultText = label != null ? label.text : "";
	}
}

public class UISlider : MonoBehaviour
{
	public Transform foreground;
	public Vector2 fullSize = Vector2.zero;
	[SerializeField] float rawValue = 1f;

	/// <summary>The value in [0, 1]; a foreground sprite shows it as its fill, another foreground as its width.</summary>
	public float sliderValue
	{
		get { return rawValue; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (v == rawValue) return;
			rawValue = v;
			UISprite sprite = foreground != null ? foreground.GetComponent<UISprite>() : null;
			if (sprite != null && sprite.type == UISprite.Type.Filled) sprite.fillAmount = v;
			else if (foreground != null) foreground.localScale = new Vector3(fullSize.x * v, fullSize.y, 1f);
		}
	}
}

/// <summary>Lays its children out in cells of cellWidth x cellHeight, maxPerLine to a line (0: one line).</summary>
public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool repositionNow;
	public bool sorted;
	public bool hideInactive = true;

	bool mStarted;

	void Start() { mStarted = true; Reposition(); }

	void Update() { if (repositionNow) { repositionNow = false; Reposition(); } }

	public void Reposition()
	{
		if (!mStarted) { repositionNow = true; return; }
		List<Transform> list = NGUITools.Children(transform, hideInactive, sorted);
		int x = 0, y = 0;
		foreach (Transform t in list)
		{
			float depth = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * x, -cellHeight * y, depth)
				: new Vector3(cellWidth * y, -cellHeight * x, depth);
			if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
		}
		UIDraggablePanel drag = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
		if (drag != null) drag.UpdateScrollbars(true);
	}
}

/// <summary>Lays its children out by the size of their widgets: columns to a row (0: one row), each column
/// as wide as its widest child and each row as high as its highest, with padding around every cell.</summary>
public class UITable : MonoBehaviour
{
	public enum Direction { Down, Up }

	public int columns;
	public Direction direction = Direction.Down;
	public Vector2 padding = Vector2.zero;
	public bool sorted;
	public bool hideInactive = true;
	public bool repositionNow;

	bool mStarted;

	void Start() { mStarted = true; Reposition(); }

	void LateUpdate() { if (repositionNow) { repositionNow = false; Reposition(); } }

	public void Reposition()
	{
		if (!mStarted) { repositionNow = true; return; }
		List<Transform> list = NGUITools.Children(transform, hideInactive, sorted);
		int cols = columns > 0 ? Mathf.Min(columns, list.Count) : list.Count;
		if (cols == 0) return;
		var bounds = new Bounds[list.Count];
		var widths = new float[cols];
		var heights = new float[(list.Count + cols - 1) / cols];
		for (int i = 0; i < list.Count; ++i)
		{
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds(list[i], list[i]);
			Vector3 s = list[i].localScale;
			b.SetMinMax(Vector3.Scale(b.min, s), Vector3.Scale(b.max, s));
			bounds[i] = b;
			widths[i % cols] = Mathf.Max(widths[i % cols], b.size.x);
			heights[i / cols] = Mathf.Max(heights[i / cols], b.size.y);
		}
		float y = 0f;
		for (int row = 0; row < heights.Length; ++row)
		{
			float x = 0f;
			for (int col = 0; col < cols && row * cols + col < list.Count; ++col)
			{
				Transform t = list[row * cols + col];
				Bounds b = bounds[row * cols + col];
				float py = direction == Direction.Down ? -(y + padding.y) - b.max.y : y + padding.y - b.min.y;
				t.localPosition = new Vector3(x + padding.x - b.min.x, py, t.localPosition.z);
				x += widths[col] + padding.x * 2f;
			}
			y += heights[row] + padding.y * 2f;
		}
	}
}

/// <summary>A clipped panel whose content is dragged or scrolled: moving it shifts the panel and its clip area
/// the opposite way, as NGUI does, and raises the maker's onScrollIsActived with the panel's object.</summary>
public class UIDraggablePanel : MonoBehaviour
{
	public delegate void OnScrollIsActived(GameObject panel);
	public static event OnScrollIsActived onScrollIsActived;

	public delegate void OnDragFinished();
	public OnDragFinished onDragFinished;

	public Vector3 scale = Vector3.up;
	public float scrollWheelFactor;

	bool mStored;
	Vector3 mStartPosition;
	Vector4 mStartClip;

	public UIPanel panel { get { return GetComponent<UIPanel>(); } }

	void Awake() { Store(); }

	void Store()
	{
		if (mStored) return;
		mStored = true;
		mStartPosition = transform.localPosition;
		if (panel != null) mStartClip = panel.clipRange;
	}

	public void MoveRelative(Vector3 relative)
	{
		Store();
		transform.localPosition += relative;
		if (panel != null) panel.clipRange = new Vector4(panel.clipRange.x - relative.x, panel.clipRange.y - relative.y, panel.clipRange.z, panel.clipRange.w);
		if (onScrollIsActived != null) onScrollIsActived(gameObject);
	}

	/// <summary>The mouse wheel: moves the content along scale by delta times scrollWheelFactor.</summary>
	public void Scroll(float delta)
	{
		if (enabled && gameObject.activeInHierarchy && scrollWheelFactor != 0f) MoveRelative(scale * (-delta * scrollWheelFactor));
	}

	/// <summary>Puts the content back where it started.</summary>
	public void ResetPosition()
	{
		Store();
		transform.localPosition = mStartPosition;
		if (panel != null) panel.clipRange = mStartClip;
	}

	/// <summary>Updates the scroll bars in NGUI; none are drawn here.</summary>
	public void UpdateScrollbars(bool recalculateBounds) { }
}

/// <summary>Put on the items of a draggable panel: dragging an item drags the panel; letting go ends the drag.</summary>
public class UIDragPanelContents : MonoBehaviour
{
	public UIDraggablePanel draggablePanel;

	void Start() { if (draggablePanel == null) draggablePanel = NGUITools.FindInParents<UIDraggablePanel>(gameObject); }

	void OnDrag(Vector2 delta)
	{
		if (enabled && draggablePanel != null) draggablePanel.MoveRelative(Vector3.Scale(delta, draggablePanel.scale));
	}

	void OnPress(bool pressed)
	{
		if (!pressed && draggablePanel != null && draggablePanel.onDragFinished != null) draggablePanel.onDragFinished();
	}
}

/// <summary>Springs a panel towards target, then disables itself.</summary>
public class SpringPanel : MonoBehaviour
{
	public Vector3 target = Vector3.zero;
	public float strength = 10f;

	void Update()
	{
		Vector3 before = transform.localPosition;
		Vector3 after = Vector3.Lerp(before, target, strength * Time.deltaTime);
		if ((after - target).magnitude < 0.01f) { after = target; enabled = false; }
		transform.localPosition = after;
		UIPanel panel = GetComponent<UIPanel>();
		Vector3 d = after - before;
		if (panel != null) panel.clipRange = new Vector4(panel.clipRange.x - d.x, panel.clipRange.y - d.y, panel.clipRange.z, panel.clipRange.w);
	}
}
