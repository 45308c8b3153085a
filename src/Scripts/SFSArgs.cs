/*
 * Event payload whose dictionary comes from alternating key/value arguments or decoded JSON, and
 * which ToString serializes back to text.
 */
using System;
using System.Collections.Generic;

public class SFSArgs : EventArgs
{
	public readonly Dictionary< string, object > args;
	
	public SFSArgs( params object[] p )
	{
		args = new Dictionary< string, object >();
		
		// Reads arguments in pairs, so ("id", 5) gives id=5; an odd count, a non-string key or a
		// repeated key throws.
		for( int a = 0; a < p.Length; a += 2 )
		{
			args.Add( (string)p[ a ], p[ a + 1 ] );
		}
	}
	
	private SFSArgs( Dictionary< string, object > args )
	{
		this.args = args;
	}
	
	public static SFSArgs Deserialize( string args )
	{
		return new SFSArgs( (Dictionary< string, object >)MiniJSON.JsonDecode( args ) );
	}
	
	public override string ToString()
	{
		return ObjectSerializer.Serialize( args );
	}}
