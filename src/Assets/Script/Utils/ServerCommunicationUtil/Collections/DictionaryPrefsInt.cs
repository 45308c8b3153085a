/*
 * Keeps a string-to-int map persisted as a JSON string in PlayerPrefs under PrefsKey. The indexer
 * loads it lazily on first access and writes it back only when a set actually changes the stored
 * value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DictionaryPrefsInt : Dictionary<string,int> {

	private Dictionary<string,object> data;
	private bool loaded;
	
	public DictionaryPrefsInt(string prefsKey) {
		this.PrefsKey = prefsKey;
		loaded = false;
	}
	
	public string PrefsKey {
		get;
		private set;
	}

	new public int? this[string key]
	{
		get {
			if ( !loaded ) 
				Load();
					
			return data.ContainsKey(key)?(int?) data[key]:null;
		}
		set {
			bool changed = false;
			// Reading through the getter first forces the lazy Load, so data is non-null before it
			// is written.
			int? currentValue = this[key];
			if (null != value)
			{
				changed = null == currentValue || ! currentValue.Value.Equals(value.Value);
				data[key] = value.Value;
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
		
		// A missing entry or JSON that is not an object yields an empty map.
		if (null == data)
			data = new Dictionary<string, object>();
		loaded = true;
	}
	
	private void Save() {
		PlayerPrefs.SetString(PrefsKey,MiniJSON.JsonEncode(data));
		PlayerPrefs.Save();
	}
}
