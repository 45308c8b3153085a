using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// Words not allowed in user names and chat: a text matches when it contains one of them, in any case.
/// </summary>
public class BlackList
{
	private readonly Regex words;

	public BlackList(IEnumerable<string> words)
	{
		List<string> patterns = new List<string>();
		foreach (string word in words)
		{
			string trimmed = word.Trim();
			if (0 < trimmed.Length && !trimmed.StartsWith("#")) patterns.Add(Regex.Escape(trimmed));
		}
		this.words = 0 < patterns.Count ? new Regex(string.Join("|", patterns.ToArray()), RegexOptions.IgnoreCase) : null;
	}

	public bool IsMatch(string text)
	{
		return null != words && !string.IsNullOrEmpty(text) && words.IsMatch(text);
	}

	public string ReplaceAll(string text, string replacement)
	{
		return null != words && null != text ? words.Replace(text, replacement) : text;
	}
}
