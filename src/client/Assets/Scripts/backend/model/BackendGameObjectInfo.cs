/*
 * Wraps the description of one game object parsed from a backend dictionary. The constructor reads
 * id, progid and type, and keeps a merged copy of the top-level entries and the nested "info"
 * entries for keyed lookup. It also copies three positional lists (properties, integers, floats).
 * GetExtraData reads one slot of those lists as chosen by a BackendGameObjectInfoConfig.
 */
using System;

using System.Collections;
using System.Collections.Generic;

using UnityEngine;


public class BackendGameObjectInfo
{
    public const string KEY_ID = "id";
    public const string KEY_PROGID = "progid";
    public const string KEY_TYPE = "type";
    public const string KEY_INFO = "info";
    public const string KEY_PROPERTIES = "properties";
    public const string KEY_INTEGERS = "integers";
    public const string KEY_FLOATS = "floats";

    /// <summary>
    /// Top-level entries of the source dictionary with the nested "info" entries added after them,
    /// read through the string indexer.
    /// </summary>
    private IDictionary data;
    private IList<string> properties;
    private IList<long> integers;
    private IList<double> floats;


    public BackendGameObjectInfo(IDictionary info)
    {
        // Int32.MinValue marks a missing id. An id that really equals Int32.MinValue is rejected
        // the same way.
        int id = SecureDictionaryAccesor.Get<int>(info, KEY_ID, Int32.MinValue);

        if (id == Int32.MinValue)
        { 
            throw new ArgumentException(string.Format("Expected an int as '{0}'", KEY_ID), MiniJSON.JsonEncode(info));
        }

        this.data = new Dictionary<object, object>();
        this.properties = new List<string>();
        this.integers = new List<long>();
        this.floats = new List<double>();

        this.Id = id;
        this.ProgId = SecureDictionaryAccesor.Get<string>(info, KEY_PROGID, null);
        this.Type = SecureDictionaryAccesor.Get<string>(info, KEY_TYPE, null);
        
        DictionaryUtil.AddAll(info, this.data);
        DictionaryUtil.AddAll(info[KEY_INFO] as IDictionary, this.data);
        
        IEnumerator it;

        // A missing list is read as empty, so all three lists may end up with zero elements.
        it = SecureDictionaryAccesor.Get<IEnumerable>(info, KEY_PROPERTIES, new List<System.Object>()).GetEnumerator();
        while (it.MoveNext())
        {
            // Elements that are not strings are stored as null by the "as" cast, so positions stay
            // aligned with the source list.
            this.properties.Add(it.Current as string);
        }

        it = SecureDictionaryAccesor.Get<IEnumerable>(info, KEY_INTEGERS, new List<System.Object>()).GetEnumerator();
        while (it.MoveNext())
        {
            // Null or unparseable entries are stored as long.MinValue rather than skipped, so
            // index i here still matches index i in the server list.
            long integer = it.Current != null? SecurestringConverter.toLong(it.Current.ToString(), long.MinValue) : long.MinValue;
            this.integers.Add(integer);
        }
        
        it = SecureDictionaryAccesor.Get<IEnumerable>(info, KEY_FLOATS, new List<System.Object>()).GetEnumerator();
        while (it.MoveNext())
        {
            // The same sentinel rule applies to floats, using double.MinValue.
            double _float = it.Current != null? SecurestringConverter.toDouble(it.Current.ToString(), double.MinValue) : double.MinValue;
            this.floats.Add(_float);
        }
    }

    public int Id { get; private set; }
    public string ProgId { get; private set; }
    public string Type { get; private set; }

    public ICollection Keys { get { return this.data.Keys; } }
    /// <summary>
    /// Looks up the merged data with null as the fallback for keys that are absent.
    /// </summary>
    public System.Object this[string key]
    {
        get
        {
            return SecureDictionaryAccesor.Get<System.Object>(this.data, key, null);
        }
    }


    public int PropertiesCount
    { 
        get 
        { 
            return this.properties.Count; 
        } 
    }

    /// <summary>
    /// Index must be within 0..PropertiesCount-1, or the List indexer throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public string GetProperty(int index)
    {
        return this.properties[index];
    }

    public int IntegersCount
    {
        get
        {
            return this.integers.Count;
        } 
    }

    public long GetInteger(int index)
    {
        return this.integers[index];
    }

    public int FloatsCount
    {
        get
        {
            return this.floats.Count;
        } 
    }

    public double GetFloat(int index)
    {
        return this.floats[index];
    }

    /// <summary>
    /// Chooses the list by InfoType and reads the element at Index. The config must come from the
    /// index constructor, because the default-value constructors leave Index at -1, which the list
    /// indexer rejects. The final cast unboxes the value, so T must match exactly: long for
    /// integers, double for floats, string for properties. Asking for int from the integers list
    /// throws InvalidCastException.
    /// </summary>
    public T GetExtraData<T>(BackendGameObjectInfoConfig infoConfig)
    {
        System.Object result = null;

        int index = infoConfig.Index;

        switch (infoConfig.InfoType)
        {
            case BackendExtraDataKey.integers: { result = this.GetInteger(index); } break;
            case BackendExtraDataKey.floats: { result = this.GetFloat(index); } break;
            case BackendExtraDataKey.properties: { result = this.GetProperty(index); } break;
        }

        return (T)result;
    }
}
