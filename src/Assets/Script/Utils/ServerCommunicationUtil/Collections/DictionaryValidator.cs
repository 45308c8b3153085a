using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// This class is meant to help fail fast during key evaluation of <see cref="System.Collections.Generic.Dictionary<TKey, TValue>">dictionaries</see> by checking key existance and type.
/// </summary>
public class DictionaryValidator 
{
	private Dictionary<object, Type> parameterToType;

	public DictionaryValidator(Dictionary<object, Type> parameterToType) 
	{
		this.parameterToType = new Dictionary<object, Type>(parameterToType);
	}
	
	/// <summary>
	/// Stablishes equivalence <b>inclusion</b> relation between <code>from</code> and <code>to</code>.
	/// 
	/// It checks if every key in the <b>inner</b> dictionaries are contained, and if the corresponding values are of a type or subtype of the assigned one in <see cref="parameterToType">parameterToType</see>.
	/// 
	/// <example>from = {KEY : "value"}</example>
	/// <example>to = {KEY : string}</example>
	/// 
	/// <example>from = {KEY : (Type) string}</example>
	/// <example>to = {KEY : (Type) string}</example>
	/// 
	/// <example>from = {KEY : (Type) IEnumerator }</example>
	/// <example>to = {KEY : (Type) IEnumerator }</example>
	/// </summary>
	/// <param name="dictionary">Dictionary to verify against <see cref="parameterToType">parameterToType</see> </param>
	/// <param name="throwException">If set to <c>true</c> throw exception on errors.</param>
	/// <returns>List of validation errors.</returns>
	public List<string> Validate( IDictionary dictionary, bool throwException = true )
	{
		List<string> validationErrors = new List<string>();
		foreach ( object key in parameterToType.Keys ) 
		{
			if ( dictionary.Contains( key ) )
			{
				object candidate = dictionary[key];
				Type t = parameterToType[key];
				if ( !SecureCasting.IsCastable(candidate,t) )
				{
					validationErrors.Add(string.Format("Value ({1}) not castable to '{0}'",t.ToString(),(null!=candidate?candidate:"null")));
				}
			}
			else {
				validationErrors.Add(string.Format("Key not found: '{0}'", key));
			}
		}
		
		if (throwException && 0 < validationErrors.Count)
			throw new ArgumentException( MiniJSON.JsonEncode(validationErrors) );
		return validationErrors;
	}
}
