/*
 * Validates a raw object dictionary against a schema of parallel sequences (keys, types, mandatory
 * flags and defaults) taken from an SFSInitDataSet. It keeps its own copy holding only the
 * schema's keys. Get and Contains read that copy, with Get going through SecureDictionaryAccesor.
 * Put writes to the copy with no type check.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public class SFSInitData
{
    /// <summary>
    /// The schema used by the public constructor.
    /// </summary>
    public static readonly SFSInitDataSet DataSet = new SFSInitDataSet_1_0();
    private IDictionary< object, object > data;

    public SFSInitData( IDictionary< object, object > data ) : this( data, DataSet )
    {
    }

    protected SFSInitData( IDictionary< object, object > data, SFSInitDataSet dataSet )
    {
        if( data == null )
        {
            throw new ArgumentNullException( "data" );
        }

        if( dataSet == null )
        {
            throw new ArgumentNullException( "dataSet" );
        }

        this.data = new Dictionary< object, object >();

        // The four sequences are walked in step. The types sequence must be at least as long as
        // the keys, while missing mandatory flags count as false and missing defaults as null.
        // Input keys that are not in the schema are not copied.
        using( var keysIterator = dataSet.GetKeys().GetEnumerator() )
        {
            using( var typesIterator = dataSet.GetTypes().GetEnumerator() )
            {
				using( var mandatoriesIterator = dataSet.GetMandatories().GetEnumerator() )
				{
                    using( var defaultsIterator = dataSet.GetDefaults().GetEnumerator() )
                    {
                        while( keysIterator.MoveNext() )
                        {
                            if( typesIterator.MoveNext() == false )
                            {
                                throw new ArgumentException( string.Format( "Keys and types count don't match in: {0}", dataSet.GetType().ToString() ) );
                            }

                            var key = keysIterator.Current;
                            var type = typesIterator.Current;
                            var mandatory = mandatoriesIterator.MoveNext() ? mandatoriesIterator.Current : false;
                            var defaultValue = defaultsIterator.MoveNext() ? defaultsIterator.Current : null;

                            // Mandatory keys get no fallback, so a missing one comes back as null
                            // and is rejected just below. Optional keys fall back to their schema
                            // default.
                            object value = SecureDictionaryAccesor.GetRaw( data, key, mandatory ? null : defaultValue );

                            if( mandatory && value == null )
                            {
                                throw new ArgumentNullException( string.Format( "Not found, expected mandatory: {0}", key.ToString() ) );
                            }

                            // IsAssignableFrom also accepts subclasses and implementations of the
                            // declared type.
                            if( !type.IsAssignableFrom( value.GetType() ) )
                            {
                                throw new ArgumentNullException( string.Format( "{0} value expected to be of type '{1}', it was '{2}'", key.ToString(), type.ToString(), value.GetType().ToString() ) );
                            }

                            this.data[ key ] = value;
                        }
                    }
				}
            }
        }
    }

    public bool Contains( object key )
    {
        return data.ContainsKey( key );
    }

    /// <summary>
    /// When the second argument is omitted, [Optional] passes default(E) as the fallback.
    /// </summary>
    public E Get< E >( object key, [Optional] E defaultValue )
    {
        return SecureDictionaryAccesor.Get( data, key, defaultValue );
    }

    public void Put( object key, object value )
    {
        this.data[ key ] = value;
    }
}
