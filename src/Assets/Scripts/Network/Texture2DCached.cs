using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Downloads images by URL (WWW) and keeps them in memory, so each one is fetched once.
/// An image that can't be had is a blank placeholder texture, as WWW.texture gives it.
/// </summary>
public class TextureCache : MonoBehaviour
{
	private const string GAMEOBJECT_INSTANCE = "_TEXTURE_CACHE_";

	private static TextureCache INSTANCE = null;
	public static TextureCache instance {
		get {
			INSTANCE = SingletoneUnity.Instantiate<TextureCache>(INSTANCE, GAMEOBJECT_INSTANCE);
			return INSTANCE;
		}
	}

	private readonly Dictionary<string, Texture2D> cache = new Dictionary<string, Texture2D>();

	void Awake() {
		DontDestroyOnLoad(gameObject);
	}

	/// <param name="keep">Whether the downloaded image stays in the cache</param>
	public void LoadTexture(string url, Action<Texture2D> onDone, bool keep = true) {
		Texture2D texture;
		// An empty URL gets a fresh 8x8 texture at once and is not cached.
		if (string.IsNullOrEmpty(url)) {
			onDone(new Texture2D(8, 8));
		} else if (cache.TryGetValue(url, out texture)) {
			// A cached image calls onDone before LoadTexture returns. A download calls it in a
			// later frame.
			onDone(texture);
		} else {
			StartCoroutine(Download(url, onDone, keep));
		}
	}

	private IEnumerator Download(string url, Action<Texture2D> onDone, bool keep) {
		WWW www = new WWW(url);
		yield return www;
		// The texture is taken before Dispose. A failed download still yields one, and with keep
		// it is cached, so that URL is not fetched again until FreeCache.
		Texture2D texture = www.texture;
		if (!string.IsNullOrEmpty(www.error)) {
			Logging.LogWarning("Image not loaded {0}: {1}", url, www.error);
		}
		www.Dispose();
		if (keep) {
			cache[url] = texture;
		}
		onDone(texture);
	}

	public void FreeCache() {
		cache.Clear();
	}
}

/// <summary>
/// Gives a texture by URL through the TextureCache: on the GameObject of a UITexture (SetUrl shows it there),
/// or as a loader of its own (NewInstance) that is gone once it has given its texture.
/// </summary>
public class Texture2DCached : MonoBehaviour
{
	private bool ownLoader;

	/// <param name="parent">The GameObject to hang the loader from, else a root one</param>
	/// <param name="dontDestroyOnLoad">Whether a root loader outlives a level load</param>
	public static Texture2DCached NewInstance(GameObject parent = null, bool dontDestroyOnLoad = false) {
		GameObject go = new GameObject("Texture2DCached");
		// A parent wins over dontDestroyOnLoad, which only applies to a root object.
		if (parent != null) {
			go.transform.parent = parent.transform;
		} else if (dontDestroyOnLoad) {
			DontDestroyOnLoad(go);
		}
		Texture2DCached loader = go.AddComponent<Texture2DCached>();
		loader.ownLoader = true;
		return loader;
	}

	public void CacheUrl(string url, Action<Texture> onDone) {
		TextureCache.instance.LoadTexture(url, (Texture2D texture) => {
			if (onDone != null) {
				onDone(texture);
			}
			// this != null uses Unity's check, so a loader already destroyed is left alone. Only
			// loaders from NewInstance remove themselves.
			if (ownLoader && this != null) {
				Destroy(gameObject);
			}
		});
	}

	/// <summary>
	/// The same as CacheUrl: the texture from the cache, downloaded first when it is not there.
	/// </summary>
	public void TextureFromCacheUrl(string url, Action<Texture> onDone) {
		CacheUrl(url, onDone);
	}

	/// <summary>
	/// Shows the image in the UITexture of this GameObject, then tells it.
	/// </summary>
	public void SetUrl(string url, Action<Texture> onDone) {
		CacheUrl(url, (Texture texture) => {
			// The GameObject may be gone by the time the image arrives. Then only onDone is told.
			UITexture uiTexture = this != null ? GetComponent<UITexture>() : null;
			if (uiTexture != null) {
				uiTexture.mainTexture = texture;
			}
			if (onDone != null) {
				onDone(texture);
			}
		});
	}

	/// <summary>
	/// A new texture with the pixels of the rectangle (x, y from the bottom left, as Unity's textures).
	/// </summary>
	public static Texture2D ClipTexture(Texture2D source, int x, int y, int width, int height) {
		// Clamped to the part inside the source and to at least 1: a source 100 wide with x 90 and
		// width 20 gives 10.
		width = Mathf.Max(1, Mathf.Min(width, source.width - x));
		height = Mathf.Max(1, Mathf.Min(height, source.height - y));
		Texture2D clip = new Texture2D(width, height);
		for (int j = 0; j < height; j++) {
			for (int i = 0; i < width; i++) {
				clip.SetPixel(i, j, source.GetPixel(x + i, y + j));
			}
		}
		clip.Apply();
		return clip;
	}
}
