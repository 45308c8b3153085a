/*
 * Builds a read-only record of an interaction between two users from a loosely typed dictionary.
 * NewInstance checks and parses the required fields, then hands the raw dictionary to the private
 * constructor, so NewInstance is the only way to create one. The indexer later exposes any raw
 * parameter, including ones with no property of their own.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class BackendInteraction {
	private const string KEY_ID				= "id";
	private const string KEY_TYPE			= "type";
	private const string KEY_USER1ID		= "user1Id";
	private const string KEY_USER1NAME		= "user1Name";
	private const string KEY_USER2ID		= "user2Id";
	private const string KEY_USER2NAME		= "user2Name";

	private IDictionary parameters;
	/// <summary>
	/// Copies each entry into a new dictionary, so keys the caller later adds to or removes from
	/// its own dictionary don't show up here.
	/// </summary>
	private BackendInteraction(IDictionary parameters) {
		this.parameters = new Dictionary<object, object>();
		IDictionaryEnumerator it = parameters.GetEnumerator();
		while(it.MoveNext()) {
			this.parameters[it.Key] = it.Value;
		}
	}

	public long Id { get; private set; }
	public BackendInteractionType Type { get; private set; }
	public int User1Id { get; private set; }
	public string User1Name { get; private set; }
	public int User2Id { get; private set; }
	public string User2Name { get; private set; }

	public static BackendInteraction NewInstance(IDictionary parameters) {
		long   id = Int64.MinValue;
		BackendInteractionType type = BackendInteractionType.friendship;
		int user1Id = Int32.MinValue;
		string user1Name = null;
		int user2Id = -1;
		string user2Name = null;

		// Each step runs only while all earlier ones succeeded. id, type and user1Id are required,
		// so if any is missing or unparsable, the method returns null instead of an instance.
		bool ok = true;
		if(ok) { ok = Int64.TryParse( SecureDictionaryAccesor.GetRaw( parameters, KEY_ID, string.Empty).ToString(), out id); }
		if(ok) { ok = SecureEnum.TryParse<BackendInteractionType>(SecureDictionaryAccesor.GetRaw( parameters, KEY_TYPE, string.Empty).ToString(), out type); }
		if(ok) { ok = Int32.TryParse( SecureDictionaryAccesor.GetRaw( parameters, KEY_USER1ID, string.Empty).ToString(), out user1Id); }
		// user2Id and user2Name are optional and are read only when their key is present;
		// otherwise user2Id stays -1 and user2Name stays null. A user2Id that is present but not
		// numeric still fails the whole parse.
		if(ok && SecureDictionaryAccesor.GetRaw( parameters, KEY_USER2ID) != null) { ok = Int32.TryParse( SecureDictionaryAccesor.GetRaw( parameters, KEY_USER2ID, string.Empty).ToString(), out user2Id); }
		if(ok) { user1Name = SecureDictionaryAccesor.GetRaw( parameters, KEY_USER1NAME, string.Empty).ToString();}
		if(ok && SecureDictionaryAccesor.GetRaw( parameters, KEY_USER2NAME) != null) { user2Name = SecureDictionaryAccesor.GetRaw( parameters, KEY_USER2NAME, string.Empty).ToString();}

		BackendInteraction result = null;
		if(ok) { 
			result = new BackendInteraction(parameters);
			result.Id = id;
			result.Type = type;
			result.User1Id = user1Id;
			result.User1Name = user1Name;
			result.User2Id = user2Id;
			result.User2Name = user2Name;
		}
		return result;
	}

	/// <summary>
	/// Returns any raw parameter, passing string.Empty to GetRaw as the fallback for absent keys.
	/// </summary>
	public object this[object key] {
		get {
			return SecureDictionaryAccesor.GetRaw( parameters, key, string.Empty);
		}
	}
}
