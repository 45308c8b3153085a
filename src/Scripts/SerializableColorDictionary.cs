/*
 * Builds a string-to-Color lookup in Awake from a key/value list edited in the Inspector, so other
 * scripts can read Dictionary from their Start onward.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SerializableColorDictionary : MonoBehaviour
{
    [Serializable]
    public class KeyValuePair {
        public string Key;
        public Color Value;

        public KeyValuePair (string key, Color val) {
            Key = key;
            Value = val;
        }
    }

    public List<KeyValuePair> dictionaryConfig;
    public Dictionary<string, Color> Dictionary { get; private set; }

    void Awake ()
    {
        if (dictionaryConfig == null) {
            dictionaryConfig = new List<KeyValuePair>();
        }
        Dictionary = new Dictionary<string, Color>();
        foreach (KeyValuePair kvp in dictionaryConfig) {
            // Add throws on a repeated or null key, so later entries are never added.
            Dictionary.Add(kvp.Key, kvp.Value);
        }
    }

    void Start()
    {
    }
}
