using System.Collections.Generic;

/// <summary>
/// The languages the game offers (the settings' list, plus the language bundles of the game info)
/// and the one in use, whose texts Localization shows.
/// </summary>
public class LanguageManager
{
	private static LanguageManager mInstance;

	public static LanguageManager instance
	{
		get { return mInstance ?? (mInstance = new LanguageManager()); }
	}

	public List<string> Languages { get; private set; }

	public string CurrentLanguage { get; private set; }

	private LanguageManager()
	{
		Languages = new List<string>();
	}

	public void AddLanguage(string language)
	{
		if (!string.IsNullOrEmpty(language) && !Languages.Contains(language))
		{
			Languages.Add(language);
		}
	}

	/// <summary>
	/// Uses one of the languages offered; another one is ignored.
	/// </summary>
	public void SetLanguage(string language)
	{
		if (!Languages.Contains(language))
		{
			Logging.LogWarning("Language not offered: {0}", language);
			return;
		}
		CurrentLanguage = language;
		if (null != CyteTec.Localization.Localization.instance)
		{
			CyteTec.Localization.Localization.instance.currentLanguage = language;
		}
	}
}
