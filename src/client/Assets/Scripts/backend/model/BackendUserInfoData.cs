/*
 * Holds one column/value/type triple for a user-info update and shapes it into a dictionary for
 * JSON encoding. The value stays text whatever its declared type.
 */
using System;

using System.Collections.Generic;



public class BackendUserInfoData
{

    public enum UserInfoType
    {
        INT, STRING, BOOLEAN, DOULBE, LONG, DATE, DATETIME
    }

    public BackendUserInfoData(string column, string value, UserInfoType type)
    {
        this.Column = column;
        this.Value = value;
        this.Type = type;
    }
    public string Column { get; private set;}
    public string Value { get; private set;}
    public UserInfoType Type { get; private set;}

    /// <summary>
    /// The type is written as the enum member name, for example "INT" or "DOULBE".
    /// </summary>
    public object ToJSONObject()
    {
      Dictionary<string,System.Object> obj = new Dictionary<string,System.Object>();
      obj["column"] = this.Column;
      obj["value"] = this.Value;
      obj["type"] = this.Type.ToString();
      return obj;
    }
}
