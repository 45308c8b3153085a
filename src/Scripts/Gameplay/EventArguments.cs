/*
 * Event payload holding named values; reading a missing key yields null, and each key can be set
 * only once, with later writes ignored.
 */
using System;
using System.Collections.Generic;

public class EventArguments : EventArgs
{
	private Dictionary< string, object > args = new Dictionary< string, object >();
	
	public EventArguments () {}
	
	public object this [string key]
	{
		get 
		{
			object value = null;
			if ( args.ContainsKey( key ) )
			{
				value = args[ key ];
			}
			
			return value;
		}
		
		set 
		{
			if (!args.ContainsKey(key))
			{
				args[ key ] = value;
			}
			
		}
	}
}
