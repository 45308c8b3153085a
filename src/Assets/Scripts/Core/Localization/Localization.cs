using System;
using System.Collections.Generic;
using System.Globalization;
using CalmeZa.Apis;
using UnityEngine;

namespace CyteTec.Localization
{
	/// <summary>
	/// The game's texts in the current language and the culture that numbers are written in.
	/// A language's texts are "key=value" lines ("#" starts a comment, "\n" in a value is a line
	/// break): the language's text bundle when one was downloaded (TextAssetBundle), else
	/// Resources/Languages/&lt;language&gt;. A key without text shows as itself.
	/// LanguageManager chooses the language.
	/// </summary>
	public class Localization : MonoBehaviour
	{
		public const string LANGUAGES_FOLDER = "Languages/";

		public delegate void OnLanguagesChanged();

		/// <summary>
		/// Raised when the current language changes (texts shown must be localized again).
		/// </summary>
		public static event OnLanguagesChanged onLanguagesChanged;

		public static Localization instance { get; private set; }

		/// <summary>
		/// Culture to start with ("es-ES"), until LoadCulture.
		/// </summary>
		public string startingCulture;

		private Dictionary<string, string> texts = new Dictionary<string, string>();
		private string language;
		private CultureInfo cultureInfo;

		public string currentLanguage
		{
			get { return language; }
			set
			{
				language = value;
				TextAssetBundle bundles = TextAssetBundle.Instance;
				texts = Parse(bundles.GetCachedText(value) ?? bundles.GetCachedText(LANGUAGES_FOLDER + value));
				if (onLanguagesChanged != null) onLanguagesChanged();
			}
		}

		public CultureInfo CurrentCultureInfo
		{
			get { return cultureInfo ?? (cultureInfo = NewCulture(startingCulture) ?? CultureInfo.InvariantCulture); }
		}

		void Awake()
		{
			instance = this;
		}

		void OnDestroy()
		{
			if (instance == this) instance = null;
		}

		/// <summary>
		/// Uses the culture of the language (the current one when null) in the country given.
		/// </summary>
		public void LoadCulture(string language, string country)
		{
			string name = language ?? currentLanguage ?? CurrentCultureInfo.TwoLetterISOLanguageName;
			cultureInfo = NewCulture(string.IsNullOrEmpty(country) ? name : name + "-" + country) ?? CurrentCultureInfo;
		}

		/// <summary>
		/// The key's text, formatted with the arguments when there are any.
		/// </summary>
		public static string Localize(string key, params object[] args)
		{
			return Format(Get(key), args);
		}

		/// <summary>
		/// The key's text for an amount: a text "one|many" gives its first form for 1, else the other.
		/// </summary>
		public static string LocalizeMod(string key, int count, params object[] args)
		{
			string text = Get(key);
			if (text != null)
			{
				string[] forms = text.Split('|');
				text = forms[Math.Min(1 == count ? 0 : 1, forms.Length - 1)];
			}
			return Format(text, args);
		}

		private static string Get(string key)
		{
			string text;
			return (null != key && null != instance && instance.texts.TryGetValue(key, out text)) ? text : key;
		}

		private static string Format(string text, object[] args)
		{
			return (null == text || null == args || 0 == args.Length) ? text : string.Format(text, args);
		}

		private static Dictionary<string, string> Parse(string content)
		{
			Dictionary<string, string> result = new Dictionary<string, string>();
			if (null == content)
			{
				CyteTec.Logging.Logging.LogWarning("No texts for language {0}", instance != null ? instance.language : null);
				return result;
			}
			foreach (string line in content.Split('\n'))
			{
				int split = line.IndexOf('=');
				if (0 < split && !line.StartsWith("#"))
				{
					result[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim().Replace("\\n", "\n");
				}
			}
			return result;
		}

		private static CultureInfo NewCulture(string name)
		{
			try
			{
				return string.IsNullOrEmpty(name) ? null : new CultureInfo(name);
			}
			catch (CultureNotFoundException)
			{
				return null;
			}
		}
	}

	/// <summary>
	/// The key's text as a string's own method: "key".Localize(), "key".LocalizeMod(count, args).
	/// </summary>
	public static class LocalizationExtensions
	{
		public static string Localize(this string key)
		{
			return Localization.Localize(key);
		}

		public static string LocalizeMod(this string key, int count, params string[] args)
		{
			return Localization.LocalizeMod(key, count, args);
		}
	}
}
