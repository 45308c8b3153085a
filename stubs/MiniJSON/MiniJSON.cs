// Replacement for the MiniJSON library (outside code, not served by any registry): JSON text to
// Dictionary<string,object>, List<object>, string, bool, null, int (long when larger) for whole numbers and
// float for the others, as its callers unbox them; parsing is handed to System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

public class MiniJSON
{
    private static int lastErrorIndex = -1;

    /// <summary>The decoded value, or null when the text is no JSON (GetLastErrorIndex tells where it failed).</summary>
    public static object JsonDecode(string json)
    {
        lastErrorIndex = -1;
        // Null text and the text "null" both give null; only GetLastErrorIndex, which stays -1 for
        // both, tells them apart from a parse failure.
        if (json == null) return null;
        try
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
                return ToObject(doc.RootElement);
        }
        catch (JsonException e)
        {
            // In this stub the index is the byte offset within the failing line, as
            // System.Text.Json reports it, so on multi-line or non-ASCII text it is not a
            // character position in the whole string.
            lastErrorIndex = (int)(e.BytePositionInLine ?? 0);
            return null;
        }
    }

    public static int GetLastErrorIndex() { return lastErrorIndex; }


    public static string JsonEncode(object json)
    {
        var sb = new StringBuilder();
        Write(sb, json);
        return sb.ToString();
    }

    public string JsonSerialize(object json) { return JsonEncode(json); }

    /// <summary>The value under the key converted to T, or default when it is missing or of another kind.</summary>
    public static T Get<T>(IDictionary<string, object> dictionary, string key)
    {
        object value;
        if (dictionary == null || !dictionary.TryGetValue(key, out value) || value == null) return default(T);
        if (value is T) return (T)value;
        try { return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture); }
        catch (Exception) { return default(T); }
    }

    private static object ToObject(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                var dict = new Dictionary<string, object>();
                foreach (JsonProperty p in e.EnumerateObject()) dict[p.Name] = ToObject(p.Value);
                return dict;
            case JsonValueKind.Array:
                var list = new List<object>();
                foreach (JsonElement item in e.EnumerateArray()) list.Add(ToObject(item));
                return list;
            case JsonValueKind.String: return e.GetString();
            case JsonValueKind.True: return true;
            case JsonValueKind.False: return false;
            case JsonValueKind.Number:
                string raw = e.GetRawText();
                if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0)
                {
                    if (e.TryGetInt32(out int i)) return i;
                    if (e.TryGetInt64(out long l)) return l;
                }
                return (float)e.GetDouble();
            default: return null;
        }
    }

    private static void Write(StringBuilder sb, object value)
    {
        switch (value)
        {
            case null: sb.Append("null"); return;
            case string s: sb.Append(JsonSerializer.Serialize(s)); return;
            case bool b: sb.Append(b ? "true" : "false"); return;
            case char c: sb.Append(JsonSerializer.Serialize(c.ToString())); return;
            case Enum en: sb.Append(JsonSerializer.Serialize(en.ToString())); return;
            case float f: sb.Append(f.ToString("R", CultureInfo.InvariantCulture)); return;
            case double d: sb.Append(d.ToString("R", CultureInfo.InvariantCulture)); return;
            case IDictionary dict:
                sb.Append('{');
                bool first = true;
                foreach (DictionaryEntry entry in dict)
                {
                    if (!first) sb.Append(',');
                    first = false;
                    sb.Append(JsonSerializer.Serialize(entry.Key.ToString())).Append(':');
                    Write(sb, entry.Value);
                }
                sb.Append('}');
                return;
            case IEnumerable list:
                sb.Append('[');
                bool firstItem = true;
                foreach (object item in list)
                {
                    if (!firstItem) sb.Append(',');
                    firstItem = false;
                    Write(sb, item);
                }
                sb.Append(']');
                return;
        }
        // Any other value is written as the JSON string of its ToString.
        if (value is IConvertible conv && value.GetType().IsPrimitive || value is decimal)
            sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
        else
            sb.Append(JsonSerializer.Serialize(value.ToString()));
    }
}
