using System.Collections;

public static class DictionaryExtension
{
	/// <summary>
	/// The value under the key when it is a T, else the default (see SecureDictionaryAccesor.GetValue).
	/// </summary>
	public static T GetValue<T>( this IDictionary dictionary, object key, T defaultValue = default(T) )
	{
		return SecureDictionaryAccesor.GetValue<T>( dictionary, key, defaultValue );
	}

	public static string JsonEncode( this IDictionary dictionary )
	{
		return MiniJSON.JsonEncode( dictionary );
	}
}
