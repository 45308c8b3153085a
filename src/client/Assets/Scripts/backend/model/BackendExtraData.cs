/*
 * Holds three ordered lists of extra values (longs, doubles and strings), filled either from a
 * dictionary keyed by the BackendExtraDataKey names or from three separate sequences. Reads go by
 * index and fall back to a default with a logged warning when the index is at or past the count.
 * Writes past the end pad with zeros or empty strings up to the index. GetExtraData picks the
 * list, index and default from a config object, and ToDictionary maps each enum name back to its
 * list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class BackendExtraData
{

	/// <summary>
	/// The field initializers give the parameterless constructor three empty lists; the other
	/// constructors replace them.
	/// </summary>
	private List<long> integers = new List<long>();
	private List<double> floats = new List<double>();
	private List<string> properties = new List<string>();

    public BackendExtraData()
    {}

    public BackendExtraData(IDictionary data)
	{
		// Each parser reads its own key and passes an empty LinkedList as the fallback, so the
		// parsers always get a sequence to enumerate.
		integers = ParseIntegers(data);
		floats = ParseFloats(data);
		properties = ParseProperties(data);
	}
	
	public BackendExtraData(IEnumerable<System.Object> properties, IEnumerable<System.Object> integers, IEnumerable<System.Object> floats)
    {
        // Null sequences are swapped for empty lists so the parsers can enumerate without a null
        // check.
        this.properties = ParseProperties(properties != null ? properties : new List<System.Object>());
        this.integers = ParseIntegers(integers != null ? integers : new List<System.Object>());
        this.floats = ParseFloats(floats != null ? floats : new List<System.Object>());
    }

    /// <summary>
    /// Returns the live list rather than a copy, and returns null for any key value outside the
    /// three handled cases.
    /// </summary>
    public IEnumerable GetExtraEnumerable(BackendExtraDataKey type)
    {
        IEnumerable result = null;

        switch (type)
        {
            case BackendExtraDataKey.integers: result = this.Integers;break;
            case BackendExtraDataKey.floats: result = this.Floats;break;
            case BackendExtraDataKey.properties: result = this.Properties;break;
        }

        return result;
    }
	
	public int IntegersCount
    {
	   get
       {
           return integers.Count;
       }
	}

    public IEnumerable<long> Integers
    {
        get
        {
            return integers;
        }
    }
	
	/// <summary>
	/// Only an index at or past the count falls back; for example, with 3 items GetInteger(5) logs
	/// a warning and returns Int64.MinValue.
	/// </summary>
	public long GetInteger(int index, long devaultValue = Int64.MinValue)
	{
		long result = devaultValue;
		
		if (IntegersCount > index)
		{
			result = integers[index];
		}
		else
		{
			Logging.LogWarning ("Out of range to index {0} in integers out of {1}", index, IntegersCount);
		}
		
		return result;
	}
	
	/// <summary>
	/// Grows the list so the index exists. For example, with 2 items SetInteger(4, 9) adds zeros at
	/// 2 and 3, then 9 at 4, giving a count of 5.
	/// </summary>
	public void SetInteger(int index, long value)
	{
		if (integers.Count <= index)
		{
			while (integers.Count < index)
			{
				integers.Add(0L);
			}
			
			integers.Add(value);
		}
		else
		{
			// Insert followed by RemoveAt(index + 1) acts as a replace: the old element shifts to
			// index + 1 and is dropped.
			integers.Insert(index, value);
			integers.RemoveAt(index + 1);
		}
	}
	
	public int FloatsCount
	{
		get
		{
			return floats.Count;
		}
	}
	
	public double GetFloat(int index, double defaultValue = Double.MinValue)
	{
		double result = defaultValue;
		
		if (FloatsCount > index)
		{
			result = floats[index];
		}
		else
		{
			Logging.LogWarning ("Out of range to index {0} in floats out of {1}", index, FloatsCount);
		}
		
		return result;
	}
	
	/// <summary>
	/// Uses the same padding scheme as SetInteger, filling gaps with 0.0.
	/// </summary>
	public void SetFloat(int index, double value)
	{
		if (floats.Count <= index)
		{
			while (floats.Count < index)
			{
				floats.Add(0);
			}
			
			floats.Add(value);
		}
		else
		{
			floats.Insert(index, value);
			floats.RemoveAt(index + 1);
		}
	}

    public IEnumerable<double> Floats
    {
        get
        {
            return floats;
        }
    }
	
	public int PropertiesCount
	{
		get
		{
			return properties.Count;
		}
	}
	
	public string GetProperty(int index, string defaultValue = null)
	{
		string result = defaultValue;
		
		if (PropertiesCount > index)
		{
			result = properties[index];
		}
		else
		{
			Logging.LogWarning ("Out of range to index {0} in properties out of {1}", index, PropertiesCount);
		}
		
		return result;
	}

	/// <summary>
	/// Gaps are padded with string.Empty, not null, so GetProperty never returns null for a padded
	/// slot.
	/// </summary>
	public void SetProperty(int index, string value)
	{
		if (properties.Count <= index)
		{
			while (properties.Count < index)
			{
				properties.Add(string.Empty);
			}
			
			properties.Add(value);
		}
		else
		{
			properties.Insert(index, value);
			properties.RemoveAt(index + 1);
		}
	}

    public IEnumerable<string> Properties
    {
        get
        {
            return properties;
        }
    }

    /// <summary>
    /// Updates values with specified data
    /// </summary>
    public void Update(BackendExtraData data)
    {
        // Clears and refills the existing lists instead of replacing them, so enumerables handed
        // out earlier see the new values.
        this.integers.Clear();
        this.integers.AddRange(data.Integers);

        this.floats.Clear();
        this.floats.AddRange(data.Floats);

        this.properties.Clear();
        this.properties.AddRange(data.Properties);
    }

    /// <summary>
    /// The cast unboxes the stored value, so T must match it exactly: long for integers, double for
    /// floats, string for properties. For example, asking for int on an integer entry throws
    /// InvalidCastException.
    /// </summary>
    public T GetExtraData<T>(BackendGameObjectInfoConfig infoConfig, T defaultValue = default(T))
    {
        System.Object result = null;

        int index = infoConfig.Index;

        switch (infoConfig.InfoType)
        {
            case BackendExtraDataKey.integers: { result = this.GetInteger(index, infoConfig.DefaultInteger); } break;
            case BackendExtraDataKey.floats: { result = this.GetFloat(index, infoConfig.DefaultFloat); } break;
            case BackendExtraDataKey.properties: { result = this.GetProperty(index, infoConfig.DefaultProperty); } break;
        }

        return (T)result;
    }
	
	public IDictionary ToDictionary()
	{
		// Keys are the enum names as strings, the same names the parsers look up.
		Dictionary<string, System.Object> dictionary = new Dictionary<string, System.Object>();
		
		// Every enum member gets an entry, and a member not handled by GetExtraEnumerable maps to
		// null.
		foreach (BackendExtraDataKey key in Enum.GetValues(typeof(BackendExtraDataKey)))
		{
            dictionary [key.ToString()] = GetExtraEnumerable(key);
		}
		
		return dictionary;
	}
	
	private List<long> ParseIntegers(IDictionary data)
	{
		return ParseIntegers(SecureDictionaryAccesor.GetValue<IEnumerable<System.Object>>(data, BackendExtraDataKey.integers.ToString(), new LinkedList<System.Object>()));
	}
	
	private List<long> ParseIntegers(IEnumerable<System.Object> data)
	{
		List<long> result = new List<long>();
		
		using (IEnumerator<System.Object> enumerator = data.GetEnumerator())
		{
			string error = null;
			
			// Parsing stops at the first bad element; items parsed before it are kept and later
			// ones are dropped. For example, [1, "2", "x", 4] gives [1, 2].
			while (error == null && enumerator.MoveNext())
			{
				System.Object element = enumerator.Current;
				
				long parsed = 0;
				
				// Other non-null elements are parsed from their ToString text, so "42" becomes 42
				// while "4.5" stops parsing.
				if (SecureCasting.IsCastable<long>(element))
				{
					parsed = (long)element;
				}
				else if (element != null)
				{
					long integerValue = 0;
					
					if (long.TryParse(element.ToString(), out integerValue))
					{
						parsed = integerValue;
					}	
					else
					{
						error = string.Format("Unknown format: {0}", element);
					}
				}
				else
				{
					// A null element also ends parsing, with a warning.
					error = string.Format("What should I do with: {0}", element);
				}
				
				if (error == null)
				{
					result.Add(parsed);
				}
				else
				{
					Logging.LogWarning(error);
					break;
				}
			}
		}
		
		return result;
	}
	
	private List<double> ParseFloats(IDictionary data)
	{
		return ParseFloats(SecureDictionaryAccesor.GetValue<IEnumerable<System.Object>>(data, BackendExtraDataKey.floats.ToString(), new LinkedList<System.Object>()));
	}
	
	private List<double> ParseFloats(IEnumerable<System.Object> data)
	{
		List<double> result = new List<double>();
		
		using (IEnumerator<System.Object> enumerator = data.GetEnumerator())
		{
			string error = null;
			
			while (error == null && enumerator.MoveNext())
			{
				System.Object element = enumerator.Current;
				
				double parsed = 0;
				
				// The string fallback uses double.TryParse with the current culture, so the
				// accepted decimal separator depends on the device locale.
				if (SecureCasting.IsCastable<double>(element))
				{
					parsed = (double)element;
				}
				else if (element != null)
				{
					double doubleValue = 0;
					
					if (double.TryParse(element.ToString(), out doubleValue))
					{
						parsed = doubleValue;
					}	
					else
					{
						error = string.Format("Unknown format: {0}", element);
					}
				}
				else
				{
					error = string.Format("What should I do with: {0}", element);
				}
				
				if (error == null)
				{
					result.Add(parsed);
				}
				else
				{
					Logging.LogWarning(error);
					
					break;
				}
			}
		}
		
		return result;
	}
	
	private List<string> ParseProperties(IDictionary data)
	{
		return ParseProperties(SecureDictionaryAccesor.GetValue<IEnumerable<System.Object>>(data, BackendExtraDataKey.properties.ToString(), new LinkedList<System.Object>()));
	}
	
	private List<string> ParseProperties(IEnumerable<System.Object> enumerable)
	{
		List<string> result = new List<string>();
		
		using(IEnumerator<System.Object> enumerator = enumerable.GetEnumerator())
		{
			string error = null;
			
			while (error == null && enumerator.MoveNext())
			{
				System.Object element = enumerator.Current;
				
				string parsed = null;
				
				// Any non-null element is kept as its ToString text, so only a null stops this
				// list.
				if (element is string)
				{
					parsed = (string)element;
				}
				else if (element != null)
				{
					parsed = element.ToString();
				}
				else
				{
					error = string.Format("What should I do with: {0}", element);
				}
				
				if (error == null)
				{
					result.Add(parsed);
				}
				else
				{
					Logging.LogWarning(error);
					break;
				}
			}
		}
		
		return result;
	}
}
