using System.Collections;
using System.IO;
using UnityEngine;

namespace CalmeZa.Apis
{
	/// <summary>
	/// Texts that come as bundles (the game objects list, the language texts): the copy last
	/// downloaded, kept in the persistent data folder with its version, or else the one shipped
	/// as a TextAsset of that name in Resources.
	/// </summary>
	public class TextAssetBundle : MonoBehaviour
	{
		private const string PREFS_VERSION = "TextAssetBundle.version.";
		private const string FOLDER = "TextAssetBundles";

		private static TextAssetBundle instance;

		public static TextAssetBundle Instance
		{
			get
			{
				if (instance == null)
				{
					instance = FindObjectOfType(typeof(TextAssetBundle)) as TextAssetBundle;
					if (instance == null)
					{
						GameObject container = new GameObject("TextAssetBundle");
						DontDestroyOnLoad(container);
						instance = container.AddComponent<TextAssetBundle>();
					}
				}
				return instance;
			}
		}

		/// <summary>
		/// The bundle's text: downloaded, else shipped; null when there is none.
		/// </summary>
		public string GetCachedText(string name)
		{
			string file = CachedFile(name);
			if (File.Exists(file))
			{
				return File.ReadAllText(file);
			}
			TextAsset asset = Resources.Load(name) as TextAsset;
			return null != asset ? asset.text : null;
		}

		/// <summary>
		/// Downloads the bundle's text when this version is newer than the one kept.
		/// </summary>
		public void UpdateCachedText(string name, string url, int version)
		{
			if (version > PlayerPrefs.GetInt(PREFS_VERSION + name, 0))
			{
				StartCoroutine(Download(name, url, version));
			}
		}

		private IEnumerator Download(string name, string url, int version)
		{
			WWW www = new WWW(url);
			yield return www;
			if (!string.IsNullOrEmpty(www.error))
			{
				Logging.LogWarning("Text bundle {0} not downloaded from {1}: {2}", name, url, www.error);
				yield break;
			}
			string file = CachedFile(name);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, www.text);
			PlayerPrefs.SetInt(PREFS_VERSION + name, version);
			PlayerPrefs.Save();
		}

		private static string CachedFile(string name)
		{
			return Path.Combine(Application.persistentDataPath, FOLDER, name + ".txt");
		}
	}
}
