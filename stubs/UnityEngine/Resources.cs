// Stand-in for the Unity engine (UnityEngine): Resources.Load over the files of src/Resources (copied beside
// the program), and the asset types it gives (TextAsset, Texture2D, AudioClip, ScriptableObject, prefabs).
//
// Formats: "<path>.prefab" is a JSON GameObject tree:
//   { "name": "X", "active": true, "position": [x,y,z], "scale": [x,y,z],
//     "components": [ { "type": "UILabel", "fields": { "text": "Hello" } } ], "children": [ ... ] }
// A field value is a JSON value of the field's type: numbers, strings, enum names, arrays for vectors,
// colours, lists and arrays, objects for serializable classes; {"ref": "Child/Path"} (optionally with
// "component": "Type") points into the same prefab; {"asset": "Resources/path"} is another asset.
// A child written {"include": "Resources/path"} is that prefab's tree (its refs are paths from its own root,
// resolved once the whole prefab is built: "../Other" points past it).
// "<path>.asset" is a ScriptableObject: { "type": "ConfigAsset", "fields": { ... } }.
// .txt .json .xml .bytes .csv are TextAssets; .png .jpg are Texture2D; .wav .ogg .mp3 are AudioClips.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Load maps a path to a file under Root, builds the asset by its extension, and caches it per
    /// normalized path until Root is set again. Prefabs and .asset files go through PrefabReader,
    /// which creates GameObjects and components and fills their fields by reflection. Fields
    /// holding a ref or an asset are deferred until the whole tree, included prefabs too, exists.
    /// </summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        private static string root;

        /// <summary>The Resources folder: UNITY_RESOURCES_PATH, else "Resources" beside the program.</summary>
        public static string Root
        {
            get { return root ?? (root = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH") ?? Path.Combine(AppContext.BaseDirectory, "Resources")); }
            set { root = value; cache.Clear(); }
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type type)
        {
            if (string.IsNullOrEmpty(path)) return null;
            path = path.Replace('\\', '/').Trim('/');
            if (!cache.TryGetValue(path, out Object asset) || asset == null)
            {
                string file = FindFile(path);
                if (file == null) return null;
                asset = LoadFile(file, Path.GetFileName(path));
                cache[path] = asset;
            }
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return type.IsInstanceOfType(asset) ? asset : null;
        }
        /// <summary>
        /// Unloads nothing and returns nothing, whereas Unity's UnloadUnusedAssets frees
        /// unreferenced assets and returns an AsyncOperation; here the cache keeps every loaded
        /// asset until Root is set.
        /// </summary>
        public static void UnloadUnusedAssets() { }

        private static string FindFile(string path)
        {
            string dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            string name = Path.GetFileName(path);
            // When several files share the name, a .prefab file is taken first, and among the
            // others the first one listed wins.
            return Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == name).OrderBy(f => f.EndsWith(".prefab") ? 0 : 1).FirstOrDefault();
        }

        internal static Object LoadFile(string file, string name)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".prefab":
                    using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
                        return new PrefabReader().Read(doc.RootElement, name);
                case ".asset":
                    using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
                    {
                        Type type = Lifecycle.FindType(doc.RootElement.GetProperty("type").GetString());
                        var so = (Object)Activator.CreateInstance(type, true);
                        so.name = name;
                        if (doc.RootElement.TryGetProperty("fields", out JsonElement fields)) new PrefabReader().SetFields(so, fields);
                        return so;
                    }
                case ".png":
                case ".jpg":
                    var tex = new Texture2D(2, 2) { name = name };
                    tex.LoadImage(File.ReadAllBytes(file));
                    return tex;
                case ".wav":
                case ".ogg":
                case ".mp3":
                    // The clip holds no sound data, so its length stays 0, unlike a clip imported
                    // by Unity, which carries the decoded audio's length.
                    return new AudioClip { name = name };
                default:
                    return new TextAsset(File.ReadAllBytes(file)) { name = name };
            }
        }

        /// <summary>Builds a prefab (a GameObject tree outside the scene) and sets its components' fields.</summary>
        internal class PrefabReader
        {
            private GameObject prefabRoot;
            private readonly List<Action> refs = new List<Action>();

            internal GameObject Read(JsonElement e, string name)
            {
                prefabRoot = Build(e, null, name);
                // Deferred fields are set only here, after every node and component exists, so a
                // ref may point anywhere in the tree, including into included parts.
                foreach (Action resolve in refs) resolve();
                return prefabRoot;
            }

            private GameObject Build(JsonElement e, Transform parent, string defaultName)
            {
                if (e.TryGetProperty("include", out JsonElement include))
                {
                    string file = FindFile(include.GetString()) ?? throw new InvalidOperationException("No prefab " + include.GetString());
                    using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
                    {
                        var reader = new PrefabReader();
                        GameObject part = reader.Build(doc.RootElement, parent, Path.GetFileNameWithoutExtension(file));
                        refs.AddRange(reader.refs);
                        return part;
                    }
                }
                var go = new GameObject(e.TryGetProperty("name", out JsonElement n) ? n.GetString() : defaultName, true);
                if (prefabRoot == null) prefabRoot = go;
                if (parent != null) go.transform.SetParent(parent, false);
                if (e.TryGetProperty("active", out JsonElement a) && !a.GetBoolean()) go.SetActive(false);
                if (e.TryGetProperty("tag", out JsonElement tag)) go.tag = tag.GetString();
                if (e.TryGetProperty("position", out JsonElement p)) go.transform.localPosition = (Vector3)Convert(p, typeof(Vector3));
                if (e.TryGetProperty("scale", out JsonElement s)) go.transform.localScale = (Vector3)Convert(s, typeof(Vector3));
                if (e.TryGetProperty("rotation", out JsonElement r)) go.transform.localEulerAngles = (Vector3)Convert(r, typeof(Vector3));
                if (e.TryGetProperty("components", out JsonElement comps))
                {
                    foreach (JsonElement c in comps.EnumerateArray())
                    {
                        string typeName = c.GetProperty("type").GetString();
                        Type type = Lifecycle.FindType(typeName) ?? throw new InvalidOperationException("Unknown component type " + typeName);
                        var comp = (Component)Activator.CreateInstance(type, true);
                        comp.gameObjectValue = go;
                        go.components.Add(comp);
                        if (c.TryGetProperty("fields", out JsonElement fields)) SetFields(comp, fields);
                    }
                }
                if (e.TryGetProperty("children", out JsonElement children))
                    foreach (JsonElement child in children.EnumerateArray()) Build(child, go.transform, "GameObject");
                return go;
            }

            internal void SetFields(object target, JsonElement fields)
            {
                foreach (JsonProperty prop in fields.EnumerateObject())
                {
                    MemberInfo member = FindMember(target.GetType(), prop.Name) ?? throw new InvalidOperationException(target.GetType().Name + " has no field " + prop.Name);
                    Type type = member is FieldInfo f ? f.FieldType : ((PropertyInfo)member).PropertyType;
                    JsonElement value = prop.Value.Clone();
                    if (value.ValueKind == JsonValueKind.Object && (value.TryGetProperty("ref", out _) || value.TryGetProperty("asset", out _)))
                        refs.Add(() => Assign(member, target, Convert(value, type)));
                    else if (IsListOfRefs(value))
                        refs.Add(() => Assign(member, target, Convert(value, type)));
                    else Assign(member, target, Convert(value, type));
                }
            }

            private static bool IsListOfRefs(JsonElement value)
            {
                return value.ValueKind == JsonValueKind.Array && value.EnumerateArray().Any(i => i.ValueKind == JsonValueKind.Object && (i.TryGetProperty("ref", out _) || i.TryGetProperty("asset", out _)));
            }

            private static MemberInfo FindMember(Type type, string name)
            {
                for (Type t = type; t != null; t = t.BaseType)
                {
                    const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                    FieldInfo f = t.GetField(name, flags);
                    if (f != null) return f;
                    PropertyInfo p = t.GetProperty(name, flags);
                    if (p != null && p.CanWrite) return p;
                }
                return null;
            }

            private static void Assign(MemberInfo member, object target, object value)
            {
                if (member is FieldInfo f) f.SetValue(target, value);
                else ((PropertyInfo)member).SetValue(target, value);
            }

            private object Convert(JsonElement e, Type type)
            {
                if (e.ValueKind == JsonValueKind.Null) return null;
                if (type == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
                if (type == typeof(bool)) return e.GetBoolean();
                if (type.IsEnum) return e.ValueKind == JsonValueKind.String ? Enum.Parse(type, e.GetString(), true) : Enum.ToObject(type, e.GetInt64());
                if (type.IsPrimitive || type == typeof(decimal)) return System.Convert.ChangeType(e.ValueKind == JsonValueKind.String ? (object)e.GetString() : e.GetDouble(), type, System.Globalization.CultureInfo.InvariantCulture);
                if (typeof(Object).IsAssignableFrom(type)) return Reference(e, type);
                float[] n = e.ValueKind == JsonValueKind.Array && e.EnumerateArray().All(i => i.ValueKind == JsonValueKind.Number) ? e.EnumerateArray().Select(i => i.GetSingle()).Concat(new float[4]).ToArray() : null;
                if (type == typeof(Vector2)) return new Vector2(n[0], n[1]);
                if (type == typeof(Vector3)) return new Vector3(n[0], n[1], n[2]);
                if (type == typeof(Vector4)) return new Vector4(n[0], n[1], n[2], n[3]);
                // A Quaternion field is read as three Euler angles in degrees, not as the x, y, z,
                // w values that Unity serializes.
                if (type == typeof(Quaternion)) return Quaternion.Euler(n[0], n[1], n[2]);
                // A colour written as three numbers gets an alpha of 1.
                if (type == typeof(Color)) return new Color(n[0], n[1], n[2], e.GetArrayLength() > 3 ? n[3] : 1f);
                if (type == typeof(Rect)) return new Rect(n[0], n[1], n[2], n[3]);
                if (type == typeof(RectOffset)) return new RectOffset((int)n[0], (int)n[1], (int)n[2], (int)n[3]);
                if (type.IsArray)
                {
                    Type et = type.GetElementType();
                    JsonElement[] items = e.EnumerateArray().ToArray();
                    Array array = Array.CreateInstance(et, items.Length);
                    for (int i = 0; i < items.Length; i++) array.SetValue(Convert(items[i], et), i);
                    return array;
                }
                if (typeof(IList).IsAssignableFrom(type) && type.IsGenericType)
                {
                    var list = (IList)Activator.CreateInstance(type);
                    foreach (JsonElement item in e.EnumerateArray()) list.Add(Convert(item, type.GetGenericArguments()[0]));
                    return list;
                }
                // Unity fills serializable classes that have no parameterless constructor too
                object obj = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                SetFields(obj, e);
                return obj;
            }

            private object Reference(JsonElement e, Type type)
            {
                Object found;
                if (e.TryGetProperty("asset", out JsonElement asset)) found = Load(asset.GetString());
                else
                {
                    string path = e.GetProperty("ref").GetString();
                    // An empty ref means the prefab root, and other paths go through
                    // Transform.Find from the root, so a missing child yields null rather than an
                    // error.
                    found = path.Length == 0 ? prefabRoot : prefabRoot.transform.Find(path)?.gameObject;
                }
                if (found is GameObject go)
                {
                    if (e.TryGetProperty("component", out JsonElement c)) return go.GetComponent(c.GetString());
                    if (type == typeof(Transform)) return go.transform;
                    if (typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
                }
                return found;
            }
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] data;
        public TextAsset() : this(new byte[0]) { }
        public TextAsset(byte[] data) { this.data = data; }
        public TextAsset(string text) : this(System.Text.Encoding.UTF8.GetBytes(text)) { }
        public string text { get { return System.Text.Encoding.UTF8.GetString(data).TrimStart('\uFEFF'); } }
        public byte[] bytes { get { return data; } }
    }
}
