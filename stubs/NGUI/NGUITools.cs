// Stand-in for NGUI 2.x (Tasharen's UI plug-in for Unity, which no registry serves): NGUITools and NGUIMath,
// the helpers the game scripts call. Sounds play on an AudioSource (nothing is heard); bounds come from
// the widgets' sizes (see UIWidget).
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public static class NGUITools
{
	static AudioSource mSource;

	public static AudioSource PlaySound(AudioClip clip) { return PlaySound(clip, 1f, 1f); }
	public static AudioSource PlaySound(AudioClip clip, float volume) { return PlaySound(clip, volume, 1f); }
	public static AudioSource PlaySound(AudioClip clip, float volume, float pitch)
	{
		if (clip == null || volume <= 0.01f) return null;
		if (mSource == null) mSource = new GameObject("NGUI Sound").AddComponent<AudioSource>();
		mSource.pitch = pitch;
		mSource.volume = volume;
		mSource.clip = clip;
		mSource.Play();
		return mSource;
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		return go == null ? null : go.GetComponentInParent<T>();
	}

	/// <summary>The camera that draws the given layer.</summary>
	public static Camera FindCameraForLayer(int layer)
	{
		foreach (Camera cam in Object.FindObjectsOfType<Camera>())
			if ((cam.cullingMask & (1 << layer)) != 0) return cam;
		return null;
	}

	/// <summary>Gives go a trigger box collider around its widgets.</summary>
	public static BoxCollider AddWidgetCollider(GameObject go)
	{
		if (go == null) return null;
		BoxCollider box = go.GetComponent<BoxCollider>() ?? go.AddComponent<BoxCollider>();
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(go.transform, go.transform);
		box.isTrigger = true;
		box.center = b.center;
		box.size = new Vector3(b.size.x, b.size.y, 0f);
		return box;
	}

	public static bool GetActive(GameObject go) { return go != null && go.activeInHierarchy; }

	/// <summary>Removes NGUI's colour codes ([rrggbb] and [-]) from a text.</summary>
	public static string StripSymbols(string text)
	{
		return text == null ? null : Regex.Replace(text, @"\[[0-9a-fA-F]{6}\]|\[-\]", "");
	}

	/// <summary>The children a grid or table lays out: active ones only when hideInactive, by name when sorted.</summary>
	internal static List<Transform> Children(Transform parent, bool hideInactive, bool sorted)
	{
		var list = new List<Transform>();
		for (int i = 0; i < parent.childCount; ++i)
		{
			Transform t = parent.GetChild(i);
			if (!hideInactive || GetActive(t.gameObject)) list.Add(t);
		}
		if (sorted) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		return list;
	}
}

public static class NGUIMath
{
	/// <summary>World-space bounds of the active widgets under trans.</summary>
	public static Bounds CalculateAbsoluteWidgetBounds(Transform trans)
	{
		return Calculate(trans, null, trans.position);
	}

	/// <summary>Bounds of the active widgets under child, in root's local space.</summary>
	public static Bounds CalculateRelativeWidgetBounds(Transform root, Transform child)
	{
		return Calculate(child, root, Vector3.zero);
	}

	static Bounds Calculate(Transform trans, Transform root, Vector3 empty)
	{
		bool any = false;
		var b = new Bounds(empty, Vector3.zero);
		foreach (UIWidget w in trans.GetComponentsInChildren<UIWidget>())
		{
			w.GetLocalCorners(out Vector3 min, out Vector3 max);
			foreach (Vector3 corner in new[] { min, max, new Vector3(min.x, max.y, 0f), new Vector3(max.x, min.y, 0f) })
			{
				Vector3 p = w.transform.TransformPoint(corner);
				if (root != null) p = root.InverseTransformPoint(p);
				if (any) b.Encapsulate(p); else { b = new Bounds(p, Vector3.zero); any = true; }
			}
		}
		return b;
	}
}
