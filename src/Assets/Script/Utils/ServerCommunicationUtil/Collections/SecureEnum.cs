using System;

/// <summary>
/// A conveince abstraction around enums.
/// Serves the purpose of don't making an explicit call to <code>System.Enum.Parse</code>, 
/// which makes unsafe calls if not warped onto a try/catch block and avoiding an Exception on casting errors.
/// </summary>
public class SecureEnum {
	
	/// <summary>
	/// The with type-safety casting aproach for a string.
	/// Returns <code>T</code> described by <paramref name="candidate"/>, if casting was not possible, 
	/// <paramref name="result"/> is set to default(T) and returns false
	/// </summary>
	/// <typeparam name="T">Type to try</typeparam>
	/// <param name="candidate">Candidate casting value</param>
	/// <param name="result">Result or default(T) if casting was not possible</param>
	public static bool TryParse<T>( Type enumType, string candidate, out T result )
	{
		bool castSucessfull = true;
		try {
			result = (T) Enum.Parse(enumType, candidate);
		} catch {
			result = default(T);
			castSucessfull = false;
		}
		return castSucessfull;
	}

	/// <summary>
	/// The with type-safety casting aproach for a string.
	/// Returns <code>T</code> described by <paramref name="candidate"/>, if casting was not possible, 
	/// <paramref name="defaultT"/> is returned.
	/// </summary>
	/// <typeparam name="T">Type to try</typeparam>
	/// <param name="candidate">Candidate casting value</param>
	/// <param name="defaultT">a default value of type <typeparamref name="T"/></param>
	public static T Parse<T>( Type enumType, string candidate, T defaultT = default(T) )
	{
		T result;
		if (!TryParse(enumType, candidate, out result))
		{
			result = defaultT;
		}
		
		return result;
	}
	
	/// <summary>
	/// The with type-safety casting aproach for a string.
	/// Returns <code>T</code> described by <paramref name="candidate"/>, if casting was not possible, 
	/// <paramref name="result"/> is set to default(T) and returns false
	/// </summary>
	/// <typeparam name="T">Type to try</typeparam>
	/// <param name="candidate">Candidate casting value</param>
	/// <param name="result">Result or default(T) if casting was not possible</param>
	public static bool TryParse<T>( string candidate, out T result )
	{
		bool castSucessfull = true;
		try {
			result = (T) Enum.Parse(typeof(T), candidate);
		} catch {
			result = default(T);
			castSucessfull = false;
		}
		return castSucessfull;
	}

	/// <summary>
	/// The with type-safety casting aproach for a string.
	/// Returns <code>T</code> described by <paramref name="candidate"/>, if casting was not possible, 
	/// <paramref name="result"/> is set to <paramref name="defaultT"/>.
	/// </summary>
	/// <typeparam name="T">Type to try</typeparam>
	/// <param name="candidate">Candidate casting value</param>
	/// <param name="defaultT">a default value of type <typeparamref name="T"/></param>
	public static T Parse<T>( string candidate, T defaultT = default(T) )
	{
		T result;
		if (!TryParse<T>(candidate, out result))
		{
			result = defaultT;
		}
		
		return result;
	}
}
