/*
 * Keeps a string-keyed object map, persisted in PlayerPrefs under PrefsKey as one JSON string. The
 * map loads lazily on the first indexer access. Each write that changes it re-encodes the whole
 * map and saves PlayerPrefs at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DictionaryPrefsObject : Dictionary<string,object> {

	private Dictionary<string,object> data;
	private bool loaded;
	
	public DictionaryPrefsObject(string prefsKey) {
		this.PrefsKey = prefsKey;
		loaded = false;
	}
	
	public string PrefsKey {
		get;
		private set;
	}

	/// <summary>
	/// Hides the base indexer: values live in data, so members inherited from Dictionary still see
	/// the empty base. Assigning null removes the key.
	/// </summary>
	new public object this[string key]
	{
		get {
			if ( !loaded ) 
				Load();
					
			return data.ContainsKey(key)?data[key]:null;
		}
		set {
			bool changed = false;
			object currentValue = this[key];
			if (null != value)
			{
				changed = null == currentValue || ! currentValue.Equals(value);
				data[key] = value;
			} else {
				changed = data.Remove(key);
				
			}
			if (changed)
				Save();
		}
	}
	
	private void Load() {
		string value = PlayerPrefs.GetString( PrefsKey );
		data = MiniJSON.JsonDecode( value ) as Dictionary<string,object>;
		
		if (null == data)
			data = new Dictionary<string, object>();
		loaded = true;
	}
	
	private void Save() {
		string value = MiniJSON.JsonEncode(data);
		PlayerPrefs.SetString(PrefsKey,value);
		PlayerPrefs.Save();
	}
}
