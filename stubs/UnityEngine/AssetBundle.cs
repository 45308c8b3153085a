// Stand-in for the Unity engine (UnityEngine): GameObject.FindGameObjectWithTag, and AssetBundle: a bundle
// here is a zip archive (what WWW downloads) whose entries are assets in the formats of src/Resources (see
// Resources.cs), found by name without extension; bytes that are not a zip give no bundle, as a broken
// download does in Unity.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public sealed partial class GameObject
    {
        public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }
    }

    public class AssetBundle : Object
    {
        private readonly byte[] data;

        private AssetBundle(byte[] data) { this.data = data; }

        /// <summary>The bundle in these bytes, or null when they are not a bundle (a zip archive).</summary>
        public static AssetBundle FromBytes(byte[] bytes)
        {
            try
            {
                using (new ZipArchive(new MemoryStream(bytes ?? new byte[0]))) { }
                return new AssetBundle(bytes);
            }
            catch (InvalidDataException) { return null; }
        }

        /// <summary>
        /// This stub always gives null here, while Unity gives the bundle's main asset.
        /// </summary>
        public Object mainAsset { get { return null; } }
        public Object Load(string name) { return Load(name, typeof(Object)); }
        public Object Load(string name, Type type)
        {
            if (data == null) return null;
            using (var zip = new ZipArchive(new MemoryStream(data)))
            {
                ZipArchiveEntry entry = Find(zip, name);
                if (entry == null) return null;
                string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "assetbundle-" + Guid.NewGuid().ToString("N"))).FullName;
                try
                {
                    string file = Path.Combine(dir, entry.Name);
                    entry.ExtractToFile(file);
                    Object asset = Resources.LoadFile(file, Path.GetFileNameWithoutExtension(entry.Name));
                    if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
                    return type.IsInstanceOfType(asset) ? asset : null;
                }
                finally { Directory.Delete(dir, true); }
            }
        }
        public bool Contains(string name)
        {
            if (data == null) return false;
            using (var zip = new ZipArchive(new MemoryStream(data))) return Find(zip, name) != null;
        }
        /// <summary>
        /// Does nothing in this stub; Unity frees the bundle, and with true also the objects loaded
        /// from it.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { }

        private static ZipArchiveEntry Find(ZipArchive zip, string name)
        {
            name = name.Replace('\\', '/').Trim('/');
            return zip.Entries.FirstOrDefault(e => e.Name.Length > 0 && Path.ChangeExtension(e.FullName, null) == name)
                ?? zip.Entries.FirstOrDefault(e => e.Name.Length > 0 && Path.GetFileNameWithoutExtension(e.Name) == name);
        }
    }
}
