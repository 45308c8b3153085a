using System;
using System.Collections.Generic;
using System.Globalization;

public static class StringUtil
{
	/// <summary>
	/// The values joined by the separator, numbers written the invariant way (as the backend reads them).
	/// </summary>
	public static string Join<T>(string separator, IEnumerable<T> values) {
		var parts = new List<string>();
		if (values != null) {
			foreach (T value in values) {
				parts.Add(Convert.ToString(value, CultureInfo.InvariantCulture));
			}
		}
		return string.Join(separator, parts.ToArray());
	}
}
