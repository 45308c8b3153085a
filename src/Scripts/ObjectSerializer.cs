using System.Collections;

/// <summary>
/// Text form of an object for logs: dictionaries and lists as JSON, other objects by ToString.
/// </summary>
public static class ObjectSerializer {
	public static string Serialize(object value) {
		if (value is IDictionary || value is IList) {
			return MiniJSON.JsonEncode(value);
		}
		return (value == null) ? "null" : value.ToString();
	}
}
