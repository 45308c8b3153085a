/*
 * Checks the type before casting. IsCastable is true only for a non-null value whose runtime type
 * is toType or derives from or implements it. Cast returns defaultValue otherwise, so a boxed int
 * is not castable to long.
 */
using System;

public class SecureCasting
{
	public SecureCasting()
	{
	}

	public static bool IsCastable<T>(object valueSource)
	{
		return IsCastable(valueSource,typeof(T));
	}
	
	public static bool IsCastable(object valueSource, Type toType)
	{
		var result = null != valueSource && toType.IsAssignableFrom(valueSource.GetType());
		return result;
	}

	public static T Cast<T>( object valueSource, T defaultValue = default(T) )
	{
		T result = defaultValue;
		if ( SecureCasting.IsCastable<T>(valueSource) )
		{
			result = (T) valueSource;
		}
		return result;
	}

}
