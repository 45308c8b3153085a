/*
 * Builds a string-to-Texture lookup in Awake from the Inspector-edited list, replacing a null list
 * with an empty one so the map simply starts empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SerializableTextureDictionary : MonoBehaviour
{
    [Serializable]
    public class KeyValuePair {
        public string Key;
        public Texture Value;

        public KeyValuePair (string key, Texture val) {
            Key = key;
            Value = val;
        }
    }

    public List<KeyValuePair> dictionaryConfig;
    public Dictionary<string, Texture> Dictionary { get; private set; }

    void Awake()
    {
        if(dictionaryConfig == null) {
            dictionaryConfig = new List<KeyValuePair>();
        }
        Dictionary = new Dictionary<string, Texture>();
        foreach (KeyValuePair kvp in dictionaryConfig) {
            // Add throws on a repeated or null key, leaving the later entries missing.
            Dictionary.Add(kvp.Key, kvp.Value);
        }
    }
}
