/*
 * Reads values from untyped dictionaries without throwing on a missing key or a wrong type,
 * returning the supplied default instead. The object-taking overloads treat anything that is not
 * an IDictionary as null.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class SecureDictionaryAccesor 
{	
	public static object GetRaw( object dictionary, object key, object defaultValue = null)
	{
		return GetValueRaw(dictionary as IDictionary,key, defaultValue );
	}
	public static object GetValueRaw( IDictionary dictionary, object key, object defaultValue = null )
	{
		object result = defaultValue;
		if (null != dictionary && dictionary.Contains(key))
		{
			result = dictionary[key];
		}
		return result;
	}
	
	public static T Get<T>( object dictionary, object key, T defaultValue = default(T) )
	{
		return GetValue<T>(dictionary as IDictionary,key, defaultValue );
	}
	
	/// <summary>
	/// Unlike GetValueRaw, it reads the indexer without calling Contains. The default stays unless
	/// the value read is non-null and assignable to T.
	/// </summary>
	public static T GetValue<T>( IDictionary dictionary, object key, T defaultValue = default(T) )
	{
		T result = defaultValue;
		if (null != dictionary && null != key)
		{
			object value = dictionary[key];
			if (null != value)
			{
				if ( typeof(T).IsAssignableFrom(value.GetType()) ) 
				{
					result = (T) value;
				}
			}
		}
		return result;
	}
}
