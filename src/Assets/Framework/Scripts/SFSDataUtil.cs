/*
 * Reads typed values from SmartFoxServer data objects and user variables, returning a
 * caller-supplied default, or a per-type fallback, when the key is absent. AccesorSFSObject checks
 * the object's keys directly. AccesorSFSUser routes every typed read through one private lookup on
 * user variables and converts the raw value afterwards.
 */
using Sfs2X.Entities.Data;
using Sfs2X.Entities;
using System;

public class AccesorSFSObject
{
    public static int GetValueInt( SFSObject data, string key, object value_default = null )
    {
        int value;
        // With no default given, int.MinValue marks a missing key, so a stored int.MinValue cannot
        // be told apart from absence.
        value = value_default == null ? int.MinValue : Convert.ToInt32(value_default);
        
        return !data.ContainsKey( key ) ? value : data.GetInt( key );
    }
    public static int[] GetValueIntArray( SFSObject data, string key )
    {
        int[] value = null;

        // A missing key yields null rather than an empty array, so callers must null-check.
        return !data.ContainsKey(key) ? value : data.GetIntArray(key);
    }
    public static string GetValueString( SFSObject data, string key, object value_default = null )
    {
        string value;
        value = value_default == null ? string.Empty : Convert.ToString(value_default);
        
        return !data.ContainsKey( key ) ? value : data.GetUtfString( key );
    }

    public static bool GetValueBool(SFSObject data, string key, object value_default = null)
    {
        bool value;
        value = value_default == null ? false : Convert.ToBoolean(value_default);

        return !data.ContainsKey(key) ? value : data.GetBool(key);
    }

}

public class AccesorSFSUser
{
    public enum Keys
    {
        points,
        userId,
        id,
        country,
        URLavatar
    };

    /// <summary>
    /// Tries "userId" with -1 as the missing marker, then falls back to "id". If both are absent
    /// the result is int.MinValue.
    /// </summary>
    public static int UserId( SFSUser data )
    {
        int value;
        // A stored userId of -1 also triggers the "id" lookup.
        value = GetValueInt(data, "userId", -1);
        if (value == -1)
        {
            value = GetValueInt(data, "id");
        }

        return value;
    }
    
    public static int GetValueInt( SFSUser data, string key, object value_default = null )
    {
        int value;
        value = value_default == null ? int.MinValue : Convert.ToInt32(value_default);
        
        object v = GetValue( data, key, value );

        return Convert.ToInt32(v);
    }
    
    public static string GetValueString( SFSUser data, string key, object value_default = null )
    {
        string value = value_default == null ? string.Empty : Convert.ToString(value_default);
       
        // For a missing variable the result comes from converting value_default itself, and
        // Convert.ToString of null gives an empty string.
        object v = GetValue(data, key, value_default);

        return Convert.ToString(v);
    }
    
    public static bool GetValueBool(SFSUser data, string key, object value_default = null)
    {
        bool value = value_default == null ? false : Convert.ToBoolean(value_default);

        // For a missing variable value_default is converted directly, and Convert.ToBoolean of
        // null gives false.
        object v = GetValue(data, key, value_default);

        return Convert.ToBoolean(v);
    }
    
    private static object GetValue( SFSUser data, string key, object defaultValue)
    {
        return !data.ContainsVariable( key ) ? defaultValue : data.GetVariable( key ).Value;
    }
}
