/*
 * Models one object the backend reports as owned by an entity: an id, an amount, an optional
 * progId and type, and any extra fields. NewInstance parses it from a response dictionary, and
 * ToDictionary writes the four fixed keys back out with the extra fields merged in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BackendEntityObject 
{

	public const string KEY_ID = "id";
	public const string KEY_PROGID = "progId";
	public const string KEY_TYPE = "type";
	public const string KEY_AMOUNT = "amount";

    /// <summary>
    /// ExtraData is never null after construction, because an empty BackendExtraData takes the
    /// place of a missing one.
    /// </summary>
    public BackendEntityObject(int id, int amount = 0, string progId = null, string type = null, BackendExtraData extraData = null)
    {
		this.Id = id;
		this.ProgId = progId;
		this.Amount = amount;
		this.Type = type;
		this.ExtraData = extraData != null?extraData : new BackendExtraData();
    }
    
    public int Amount { get; set;}    
    public int Id { get; private set;}    
    public string ProgId { get; set;}
    public string Type { get; private set;}    
    public BackendExtraData ExtraData { get; private set;}
	
    /// <summary>
    /// Returns null instead of throwing when the dictionary has no usable "id". The other keys fall
    /// back to null, or to 0 for amount.
    /// </summary>
    public static BackendEntityObject NewInstance(IDictionary parameters)
    {
		bool ok = true;
		
		int? id = SecureDictionaryAccesor.Get<int?>(parameters, KEY_ID, null);
		ok = ok && id.HasValue;
		
		BackendEntityObject result = null;
		
		if (ok)
		{
            string progId = SecureDictionaryAccesor.Get<string>(parameters, KEY_PROGID, null);
			string type = SecureDictionaryAccesor.Get<string>(parameters, KEY_TYPE, null);
			int  amount = SecureDictionaryAccesor.Get<int>(parameters, KEY_AMOUNT, 0);

			// The extra data is built from the whole parameters dictionary, not from a
			// sub-dictionary.
			BackendExtraData extraData = new BackendExtraData(parameters);
			
			result = new BackendEntityObject(id.Value, amount, progId, type, extraData);
		}
		
		return result;
    }
	
	/** 
     * 
     * @link BackendEntityObject.NewInstance
     */
	public IDictionary ToDictionary()
	{
		Dictionary<string, System.Object> dic = new Dictionary<string, System.Object>();
		
		dic.Add(KEY_ID, Id);
		dic.Add(KEY_PROGID, ProgId);
		dic.Add(KEY_TYPE, Type);
		dic.Add(KEY_AMOUNT, Amount);

        // The extra-data entries are added into dic after the four fixed keys have been set.
        DictionaryUtil.AddAll(ExtraData.ToDictionary(), dic);
		
		return dic;
	}
	
}
