/*
 * Uses the same lazy-load and save-on-change scheme as DictionaryPrefsObject, but for string
 * values. They are stored in PlayerPrefs as keys and values joined by ##.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DictionaryPrefsString : Dictionary<string,string> {

	/// <summary>
	/// Keys and values must not contain ##, or they split into extra parts when loaded.
	/// </summary>
	const string DICTIONARY_JOINER = "##";

	private Dictionary<string,string> data;
	private bool loaded;
	
	public DictionaryPrefsString(string prefsKey) {
		this.PrefsKey = prefsKey;
		loaded = false;
	}
	
	public string PrefsKey {
		get;
		private set;
	}

	new public string this[string key]
	{
		get {
			if ( !loaded ) 
				Load();
					
			return data.ContainsKey(key)?data[key]:null;
		}
		// The read through this[key] also triggers Load, so data exists before it is written.
		// Setting an equal value skips the save.
		set {
			bool changed = false;
			string currentValue = this[key];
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
		data = DictionaryUtil.DictionaryFromString( value, DICTIONARY_JOINER );
		
		if (null == data)
			data = new Dictionary<string, string>();
		loaded = true;
	}
	
	private void Save() {
		string value = DictionaryUtil.DictionaryToString(data,DICTIONARY_JOINER);
		PlayerPrefs.SetString(PrefsKey,value);
		PlayerPrefs.Save();
	}
}
