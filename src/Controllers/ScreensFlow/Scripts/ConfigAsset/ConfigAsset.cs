/*
 * Holds the game settings as a ScriptableObject that is loaded on first use from Resources,
 * together with its version fields. Values are looked up by id among the top-level items and
 * inside each item's group items. Typed reads return the caller's default when the id is absent,
 * when the stored value is null, or when conversion fails.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public enum ConfigAssetItemType { String, Decimal, Integer, Check, Radio, Group }

public enum ConfigAssetItemTypeInGroup { String, Decimal, Integer, Check, Radio }

public enum ConfigAssetVersion { release, beta, alpha }

/// <summary>
/// The game settings: the ConfigAsset asset under Resources, a list of typed items by id.
/// </summary>
public class ConfigAsset : ScriptableObject {

    public const string RESOURCE_NAME = "ConfigAsset";

    private static ConfigAsset instance;

    [SerializeField]
    private List<ConfigAssetItem> items = new List<ConfigAssetItem>();

    [SerializeField]
    private string versionName = string.Empty;

    public string VersionName { get { return versionName; } }

    [SerializeField]
    private int versionNumber;

    [SerializeField]
    private ConfigAssetVersion version = ConfigAssetVersion.release;

    [SerializeField]
    private string versionRevision = string.Empty;

    public int VersionNumber { get { return versionNumber; } }

    public ConfigAssetVersion Version { get { return version; } }

    public string VersionRevision { get { return versionRevision; } }

    /// <summary>
    /// The asset loads on first access. If Resources has no asset of that name, instance stays null
    /// and every later access tries the load again.
    /// </summary>
    public static ConfigAsset Instance {
        get {
            if (instance == null) {
                instance = Resources.Load(RESOURCE_NAME, typeof(ConfigAsset)) as ConfigAsset;
            }
            return instance;
        }
    }

    public bool Contains(string key) {
        return Find(key) != null;
    }

    public object GetValue(string key) {
        ConfigAssetItem item = Find(key);
        return (item == null) ? null : item.GetValue();
    }

    /// <summary>
    /// A value already of type T is returned as it is; any other value goes through
    /// Convert.ChangeType with the invariant culture. For example, a stored string "2.5" read as
    /// float gives 2.5f, while "abc" read as int throws inside the try and returns def.
    /// </summary>
    public T GetValue<T>(string key, T def = default(T)) {
        ConfigAssetItem item = Find(key);
        if (item == null || item.GetValue() == null) {
            return def;
        }
        object value = item.GetValue();
        if (value is T) {
            return (T)value;
        }
        try {
            return (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        } catch (Exception) {
            return def;
        }
    }

    /// <summary>
    /// Items are scanned in list order, and each item's own id is checked before its group items,
    /// so the first match in that order wins when ids repeat.
    /// </summary>
    private ConfigAssetItem Find(string key) {
        foreach (ConfigAssetItem item in items) {
            if (item.Id == key) {
                item.Value = item.Value;
                return item;
            }
            foreach (ConfigAssetItemGroup groupItem in item.GroupItems) {
                if (groupItem.Id == key) {
                    // A group item match is copied into a new ConfigAssetItem on every call, so
                    // changes made to the returned item do not reach the asset.
                    ConfigAssetItem converted = new ConfigAssetItem();
                    converted.ConvertItemGroupToItem(groupItem);
                    return converted;
                }
            }
        }
        // When nothing has the id, Contains returns false, GetValue returns null and GetValue<T>
        // returns def.
        return null;
    }
}
