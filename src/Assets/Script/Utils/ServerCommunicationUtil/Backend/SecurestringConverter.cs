/// <summary>
/// This class intends to provide easy string to primitive type conversion. 
/// When the conversion method may fail, as most <code>ToX</code> methods in the framework do, we use <code>TryToX</code>, 
/// to avoid the use of Exceptions, which may consume preciuos time.
/// 
/// If primitive casting only is all you need, then this class comes in handy.
/// 
/// <b><see cref="SecurestringConverter"/> is meant to be used for strings of known type.</b>
/// 
/// If you're looking for an strong type evaluation, you'd better user a regex + secure conversion approach.
/// </summary>
/// <version>
/// 2013.03.01 
/// <ul>
/// <li>removed <code>string toString( object value )</code> not to get confused this with string<->object conversion. </li>
/// </ul> 
/// </version>
/// <version>2013.03.01</version>
public class SecurestringConverter {

	/// <summary>
	/// Transforms <paramref name="value"/> into a string. This is the same as <code>value.ToString()</code>.
	/// </summary>
	/// <param name='value'>The value to be transformde in a string.</param>
	/// <param name='defaultValue'>The value to return in case <paramref name="value"/> is null.</param>
	public static string toString( string value, string defaultValue = null )
	{
		return value ?? defaultValue;
	}
	
	/// <summary>
	/// Transforms a string into an int.
	/// </summary>
	/// <param name='value'>
	/// The string to be converted into an int.
	/// </param>
	/// <param name='defaultValue'>
	/// The <code>int</code> value to return in case the string can't be converted.
	/// </param>
	public static int toInt( string value, int defaultValue = 0 )
	{
		int result = 0;
		if (! int.TryParse( value, out result ) )
			result = defaultValue;
		return result;
	}
	
	/// <summary>
	/// Transforms a string into a long (int64).
	/// </summary>
	/// <param name='value'>
	/// The string to be converted into a long (int64).
	/// </param>
	/// <param name='defaultValue'>
	/// The <code>long</code> value to return in case the string can't be converted.
	/// </param>
	public static long toLong( string value, long defaultValue = 0 ) 
	{
		long result = 0;
		if (! long.TryParse( value, out result ) )
			result = defaultValue;
		return result;
	}
	
	/// <summary>
	/// Transforms a string into a boolean.
	/// </summary>
	/// <param name='value'>
	/// The string to be converted into a boolean.
	/// </param>
	/// <param name='defaultValue'>
	/// The <code>bool</code> value to return in case the string can't be converted.
	/// </param>
	public static bool toBoolean( string value, bool defaultValue = false )
	{
		bool result = false;
		if (! bool.TryParse( value, out result ) )
			result = defaultValue;
		return result;
	}

	/// <summary>
	/// Transforms a string into a double.
	/// </summary>
	/// <param name='value'>
	/// The string to be converted into a double.
	/// </param>
	/// <param name='defaultValue'>
	/// The <code>double</code> value to return in case the string can't be converted.
	/// </param>
	public static double toDouble( string value, double defaultValue = 0 ) 
	{
		double result = 0;
		if (! double.TryParse( value, out result ) )
			result = defaultValue;
		return result;
	}

	/// <summary>
	/// Transforms a string into a float.
	/// </summary>
	/// <param name='value'>
	/// The string to be converted into a float.
	/// </param>
	/// <param name='defaultValue'>
	/// The <code>float</code> value to return in case the string can't be converted.
	/// </param>
	public static float toFloat( string value, float defaultValue = 0 ) 
	{
		float result = 0;
		if (! float.TryParse( value, out result ) )
			result = defaultValue;
		return result;
	}
}
