/*
 * Copies entries between dictionaries and converts a string map to and from one flat joined
 * string. Text written by DictionaryToString reads back through DictionaryFromString when both use
 * the same joiner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class DictionaryUtil
{
	public const string DICIONTARY_JOINER_DEFAULT = ",";
	
	/// <summary>
	/// Assigning through the indexer overwrites keys already in the target instead of throwing on
	/// duplicates.
	/// </summary>
	public static void AddAll( IDictionary from, IDictionary to )
	{
		if (null == from)
			throw new NullReferenceException( "from" );
		
		if (null == to)
			throw new NullReferenceException( "to" );

		IDictionaryEnumerator it = from.GetEnumerator();
		while ( it.MoveNext() ) 
		{
			to[it.Key] = it.Value;
		}
	}

	public static void AddAll<K,V>( Dictionary<K,V> from, Dictionary<K,V> to )
	{
		if (null == from)
			throw new NullReferenceException( "from" );
		
		if (null == to)
			throw new NullReferenceException( "to" );
		
		var it = from.GetEnumerator();
		while ( it.MoveNext() ) 
		{
			to[it.Current.Key] = it.Current.Value;
		}
	}
	
	/// <summary>
	/// Example: {a:1, b:2} with ',' becomes "a,1,b,2". The joiner also goes between entries, and an
	/// empty map gives an empty string.
	/// </summary>
	public static string DictionaryToString( IDictionary dictionary, string joiner = DICIONTARY_JOINER_DEFAULT )
	{
		StringBuilder sb = new StringBuilder();
		
		IDictionaryEnumerator it = dictionary.GetEnumerator();
		if (it.MoveNext()) 
		{
			while ( true )
			{
				sb.AppendFormat("{0}{1}{2}",it.Key,joiner, it.Value);
				if (!it.MoveNext()) break;
				sb.Append(joiner);
			}
		}
		
		return sb.ToString();
	}
	
	/// <summary>
	/// Parts are read in pairs. A trailing unpaired part is dropped, and a repeated key keeps its
	/// last value. So "" gives an empty map, and "a,1,b" gives {a:1}.
	/// </summary>
	public static Dictionary<string,string> DictionaryFromString( string source, string joiner = DICIONTARY_JOINER_DEFAULT)
	{
		var result = new Dictionary<string,string>();
		var parts = source.Split( new string[]{joiner}, StringSplitOptions.None );
		
		int ix = 0;
		for (int ixx = ix+1; ixx < parts.Length; ixx += 2 ) 
		{
			string k = parts[ix];
			string v = parts[ixx];
			result[k] = v;
			ix += 2;
		}
		return result;		
	}
	
}
