/*
 * Maps strings to strings from an Inspector-edited list. The map is created empty in Awake and
 * filled only in Start, so code reading it during Awake sees no entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SerializableDictionary : MonoBehaviour
{
    [Serializable]
    public class KeyValuePair {
        public string Key;
        public string Value;

        public KeyValuePair (string key, string val) {
            Key = key;
            Value = val;
        }
    }

    public List<KeyValuePair> dictionaryConfig;
    public Dictionary<string, string> Dictionary { get; private set; }

    void Awake ()
    {
        if (dictionaryConfig == null) {
            dictionaryConfig = new List<KeyValuePair>();
        }
        Dictionary = new Dictionary<string, string>();
    }

    void Start ()
    {
        foreach (KeyValuePair kvp in dictionaryConfig) {
            // Add throws on a repeated or null key, stopping the fill partway.
            Dictionary.Add(kvp.Key, kvp.Value);
        }
    }
}
