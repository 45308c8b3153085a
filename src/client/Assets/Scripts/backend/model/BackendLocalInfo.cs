using System;

using System.Collections;
using System.Collections.Generic;


public class BackendLocalInfo
{

	public const string UNKNOWN_COUNTRY_CODE    = "XX";
    public const string UNKNOWN_COUNTRY_Name    = "Unknown";
    public const string UNKNOWN_COUNTRY_LANGUAGE = "English";
    public const string UNKNOWN_COUNTRY_CURRENCY_SYMBOL = "€";
    public const string UNKNOWN_COUNTRY_CURRENCY = "EUR";

	
	// Be careful this enumerations is a object copy the same name
	public enum BackendLocalInfoKey
	{
		// The server id
		id, 
		
		// float conversion
		conversion, 
		
		// string currencySymbol
		currencySymbol, 
		
		// string name
		name,  
		
		// string language
		language, 
		
		// string currency
		currency, 
		
		// string Country
		country  
	}
	
	private Dictionary<BackendLocalInfoKey, System.Object> data;
	
	public BackendLocalInfo(IDictionary data)
	{
        this.data = new Dictionary<BackendLocalInfoKey, System.Object>();

		// IMPORTANT if server changes its enum this will be wrong
        this.data[BackendLocalInfoKey.id] = SecureDictionaryAccesor.GetValue<int>(data, BackendLocalInfoKey.id.ToString(), -1);
        this.data[BackendLocalInfoKey.conversion] = SecureDictionaryAccesor.GetValue<float>(data, BackendLocalInfoKey.conversion.ToString(), 1f);
        this.data[BackendLocalInfoKey.currencySymbol] = SecureDictionaryAccesor.GetValue<string>(data, BackendLocalInfoKey.currencySymbol.ToString(), UNKNOWN_COUNTRY_CURRENCY_SYMBOL);
        this.data[BackendLocalInfoKey.name] = SecureDictionaryAccesor.GetValue<string>(data, BackendLocalInfoKey.name.ToString(), UNKNOWN_COUNTRY_Name);
        this.data[BackendLocalInfoKey.language] = SecureDictionaryAccesor.GetValue<string>(data, BackendLocalInfoKey.language.ToString(), UNKNOWN_COUNTRY_LANGUAGE);
        this.data[BackendLocalInfoKey.currency] = SecureDictionaryAccesor.GetValue<string>(data, BackendLocalInfoKey.currency.ToString(), UNKNOWN_COUNTRY_CURRENCY);
        this.data[BackendLocalInfoKey.country] = SecureDictionaryAccesor.GetValue<string>(data, BackendLocalInfoKey.country.ToString(), UNKNOWN_COUNTRY_CODE);
	}

    /// <summary>
    /// Returns the vaule stored
    /// </summary>
	public T Get<T>(BackendLocalInfoKey key)
	{
		return (T)this.data[key];
	}
	
}
