// Stands in for the SmartFoxServer 2X client API (Sfs2X): the SFSObject and SFSArray data containers.
// They keep typed values; a getter converts between number types and fails on anything else.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Sfs2X.Entities.Data
{
    public interface ISFSObject
    {
        bool ContainsKey(string key);
        bool IsNull(string key);
        string[] GetKeys();
        int Size();
        void RemoveElement(string key);
        bool GetBool(string key);
        byte GetByte(string key);
        short GetShort(string key);
        int GetInt(string key);
        long GetLong(string key);
        float GetFloat(string key);
        double GetDouble(string key);
        string GetUtfString(string key);
        bool[] GetBoolArray(string key);
        int[] GetIntArray(string key);
        string[] GetUtfStringArray(string key);
        ISFSArray GetSFSArray(string key);
        ISFSObject GetSFSObject(string key);
        void PutNull(string key);
        void PutBool(string key, bool val);
        void PutByte(string key, byte val);
        void PutShort(string key, short val);
        void PutInt(string key, int val);
        void PutLong(string key, long val);
        void PutFloat(string key, float val);
        void PutDouble(string key, double val);
        void PutUtfString(string key, string val);
        void PutBoolArray(string key, bool[] val);
        void PutIntArray(string key, int[] val);
        void PutUtfStringArray(string key, string[] val);
        void PutSFSArray(string key, ISFSArray val);
        void PutSFSObject(string key, ISFSObject val);
        string ToJson();
        string GetDump();
    }

    public interface ISFSArray
    {
        int Size();
        bool Contains(object obj);
        object GetElementAt(int index);
        bool IsNull(int index);
        void RemoveElementAt(int index);
        bool GetBool(int index);
        byte GetByte(int index);
        short GetShort(int index);
        int GetInt(int index);
        long GetLong(int index);
        float GetFloat(int index);
        double GetDouble(int index);
        string GetUtfString(int index);
        ISFSArray GetSFSArray(int index);
        ISFSObject GetSFSObject(int index);
        void AddNull();
        void AddBool(bool val);
        void AddByte(byte val);
        void AddShort(short val);
        void AddInt(int val);
        void AddLong(long val);
        void AddFloat(float val);
        void AddDouble(double val);
        void AddUtfString(string val);
        void AddSFSArray(ISFSArray val);
        void AddSFSObject(ISFSObject val);
        string ToJson();
        string GetDump();
    }

    public class SFSObject : ISFSObject
    {
        private readonly Dictionary<string, object> data = new Dictionary<string, object>();

        public static SFSObject NewInstance()
        {
            return new SFSObject();
        }

        public bool ContainsKey(string key) { return data.ContainsKey(key); }
        public bool IsNull(string key) { object v; return !data.TryGetValue(key, out v) || v == null; }
        public string[] GetKeys() { return new List<string>(data.Keys).ToArray(); }
        public int Size() { return data.Count; }
        public void RemoveElement(string key) { data.Remove(key); }

        private T Get<T>(string key)
        {
            object v;
            return data.TryGetValue(key, out v) ? Value.As<T>(v, "key '" + key + "'") : default(T);
        }

        public bool GetBool(string key) { return Get<bool>(key); }
        public byte GetByte(string key) { return Get<byte>(key); }
        public short GetShort(string key) { return Get<short>(key); }
        public int GetInt(string key) { return Get<int>(key); }
        public long GetLong(string key) { return Get<long>(key); }
        public float GetFloat(string key) { return Get<float>(key); }
        public double GetDouble(string key) { return Get<double>(key); }
        public string GetUtfString(string key) { return Get<string>(key); }
        public bool[] GetBoolArray(string key) { return Get<bool[]>(key); }
        public int[] GetIntArray(string key) { return Get<int[]>(key); }
        public string[] GetUtfStringArray(string key) { return Get<string[]>(key); }
        public ISFSArray GetSFSArray(string key) { return Get<ISFSArray>(key); }
        public ISFSObject GetSFSObject(string key) { return Get<ISFSObject>(key); }

        public void PutNull(string key) { data[key] = null; }
        public void PutBool(string key, bool val) { data[key] = val; }
        public void PutByte(string key, byte val) { data[key] = val; }
        public void PutShort(string key, short val) { data[key] = val; }
        public void PutInt(string key, int val) { data[key] = val; }
        public void PutLong(string key, long val) { data[key] = val; }
        public void PutFloat(string key, float val) { data[key] = val; }
        public void PutDouble(string key, double val) { data[key] = val; }
        public void PutUtfString(string key, string val) { data[key] = val; }
        public void PutBoolArray(string key, bool[] val) { data[key] = val; }
        public void PutIntArray(string key, int[] val) { data[key] = val; }
        public void PutUtfStringArray(string key, string[] val) { data[key] = val; }
        public void PutSFSArray(string key, ISFSArray val) { data[key] = val; }
        public void PutSFSObject(string key, ISFSObject val) { data[key] = val; }

        public string ToJson()
        {
            StringBuilder sb = new StringBuilder("{");
            bool first = true;
            foreach (KeyValuePair<string, object> kv in data)
            {
                if (!first) sb.Append(',');
                first = false;
                Value.Json(sb, kv.Key);
                sb.Append(':');
                Value.Json(sb, kv.Value);
            }
            return sb.Append('}').ToString();
        }

        /// <summary>
        /// In this stub GetDump gives the same JSON text as ToJson; in Sfs2X it gives a formatted
        /// dump that lists each key with its value's type.
        /// </summary>
        public string GetDump() { return ToJson(); }
        public override string ToString() { return "SFSObject" + ToJson(); }

        // A deep copy: what the receiving side gets after the data went over the wire.
        internal static SFSObject CopyOf(ISFSObject source)
        {
            if (source == null) return null;
            SFSObject copy = new SFSObject();
            foreach (string key in source.GetKeys())
            {
                copy.data[key] = Value.Copy(((SFSObject)source).data[key]);
            }
            return copy;
        }
    }

    public class SFSArray : ISFSArray
    {
        private readonly List<object> items = new List<object>();

        public static SFSArray NewInstance()
        {
            return new SFSArray();
        }

        public int Size() { return items.Count; }
        public bool Contains(object obj) { return items.Contains(obj); }
        public object GetElementAt(int index) { return items[index]; }
        public bool IsNull(int index) { return items[index] == null; }
        public void RemoveElementAt(int index) { items.RemoveAt(index); }

        private T Get<T>(int index) { return Value.As<T>(items[index], "index " + index); }

        public bool GetBool(int index) { return Get<bool>(index); }
        public byte GetByte(int index) { return Get<byte>(index); }
        public short GetShort(int index) { return Get<short>(index); }
        public int GetInt(int index) { return Get<int>(index); }
        public long GetLong(int index) { return Get<long>(index); }
        public float GetFloat(int index) { return Get<float>(index); }
        public double GetDouble(int index) { return Get<double>(index); }
        public string GetUtfString(int index) { return Get<string>(index); }
        public ISFSArray GetSFSArray(int index) { return Get<ISFSArray>(index); }
        public ISFSObject GetSFSObject(int index) { return Get<ISFSObject>(index); }

        public void AddNull() { items.Add(null); }
        public void AddBool(bool val) { items.Add(val); }
        public void AddByte(byte val) { items.Add(val); }
        public void AddShort(short val) { items.Add(val); }
        public void AddInt(int val) { items.Add(val); }
        public void AddLong(long val) { items.Add(val); }
        public void AddFloat(float val) { items.Add(val); }
        public void AddDouble(double val) { items.Add(val); }
        public void AddUtfString(string val) { items.Add(val); }
        public void AddSFSArray(ISFSArray val) { items.Add(val); }
        public void AddSFSObject(ISFSObject val) { items.Add(val); }

        public string ToJson()
        {
            StringBuilder sb = new StringBuilder("[");
            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0) sb.Append(',');
                Value.Json(sb, items[i]);
            }
            return sb.Append(']').ToString();
        }

        /// <summary>
        /// As for SFSObject, GetDump gives the same JSON text as ToJson in this stub, unlike Sfs2X,
        /// whose dump lists each element with its type.
        /// </summary>
        public string GetDump() { return ToJson(); }
        public override string ToString() { return "SFSArray" + ToJson(); }

        internal static SFSArray CopyOf(ISFSArray source)
        {
            if (source == null) return null;
            SFSArray copy = new SFSArray();
            foreach (object item in ((SFSArray)source).items)
            {
                copy.items.Add(Value.Copy(item));
            }
            return copy;
        }
    }

    // Conversions, copies and JSON text shared by the containers and the variables.
    internal static class Value
    {
        internal static T As<T>(object v, string where)
        {
            if (v == null) return default(T);
            if (v is T) return (T)v;
            if (IsNumber(v) && (IsNumberType(typeof(T)) || typeof(T) == typeof(bool)))
            {
                return (T)Convert.ChangeType(v, typeof(T), CultureInfo.InvariantCulture);
            }
            throw new InvalidCastException("SFS data at " + where + " is a " + v.GetType().Name + ", not a " + typeof(T).Name);
        }

        internal static bool IsNumber(object v)
        {
            return v != null && IsNumberType(v.GetType());
        }

        private static bool IsNumberType(Type t)
        {
            return t == typeof(int) || t == typeof(double) || t == typeof(long) || t == typeof(short)
                || t == typeof(byte) || t == typeof(float) || t == typeof(decimal);
        }

        internal static object Copy(object v)
        {
            if (v is ISFSObject) return SFSObject.CopyOf((ISFSObject)v);
            if (v is ISFSArray) return SFSArray.CopyOf((ISFSArray)v);
            if (v is Array) return ((Array)v).Clone();
            return v;
        }

        internal static void Json(StringBuilder sb, object v)
        {
            if (v == null) sb.Append("null");
            else if (v is bool) sb.Append((bool)v ? "true" : "false");
            else if (v is string) sb.Append(System.Text.Json.JsonSerializer.Serialize((string)v));
            else if (IsNumber(v)) sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture));
            else if (v is ISFSObject) sb.Append(((ISFSObject)v).ToJson());
            else if (v is ISFSArray) sb.Append(((ISFSArray)v).ToJson());
            else if (v is IEnumerable)
            {
                sb.Append('[');
                bool first = true;
                foreach (object item in (IEnumerable)v)
                {
                    if (!first) sb.Append(',');
                    first = false;
                    Json(sb, item);
                }
                sb.Append(']');
            }
            else Json(sb, v.ToString());
        }
    }
}
