/*
 * Copies selected entries from a raw dictionary into a private one, driven by a BackendInitDataSet
 * subclass that supplies parallel sequences of keys, types, mandatory flags and defaults. The
 * constructor walks these sequences together and validates each value before storing it. Get then
 * reads the stored copy, falling back to a typed default.
 */
using System;
using System.Collections.Generic;

public class BackendInitData {
	
	IDictionary<object,object> data;
	
	protected BackendInitData(IDictionary<object,object> data, BackendInitDataSet dataSet)
	{
		if (null == data)
			throw new ArgumentNullException("data");
		
		if (null == dataSet)
			throw new ArgumentNullException("dataSet");
		
		this.data = new Dictionary<object,object>();
		
		using (IEnumerator<object> keyIt = dataSet.GetKeys().GetEnumerator())
		using (IEnumerator<Type> typeIt = dataSet.GetTypes().GetEnumerator())
		using (IEnumerator<bool> mandatoryIt = dataSet.GetMandatories().GetEnumerator())
		using (IEnumerator<object> defaultIt = dataSet.GetDefaults().GetEnumerator())
		{
			// Keys drive the loop. A shorter types sequence throws, while shorter mandatory or
			// default sequences fall back to false and null; e.g. with 3 keys and 1 default, the
			// 2nd and 3rd keys get a null default.
			while (keyIt.MoveNext()) 
			{
				if (!typeIt.MoveNext())
					throw new ArgumentException( string.Format( "Keys and types count don't match in: {0}", 
				                                            dataSet.GetType().ToString() ) );
				
				object key = keyIt.Current;
				Type type = typeIt.Current;
				bool mandatory = mandatoryIt.MoveNext()?mandatoryIt.Current:false;
				object defaultValue = defaultIt.MoveNext()?defaultIt.Current:null;
				
				// Mandatory keys pass null as the fallback so that a missing entry is caught by
				// the next check; optional keys fall back to their default instead.
				object value = SecureDictionaryAccesor.GetRaw(data,key,mandatory ? null : defaultValue);
				if (mandatory && null == value)
					throw new ArgumentNullException( string.Format("Not found, expected mandatory: {0}",
				    	                                        key.ToString() ) );
				
				// IsAssignableFrom accepts the declared type or any subtype, so a key declared as
				// object accepts a string value.
				if (!type.IsAssignableFrom(value.GetType()))
					throw new ArgumentNullException(string.Format( "{0} value expected to be of type '{1}', it was '{2}'",
					   	                                            key.ToString(),
						                                            type.ToString(),
						                                            value.GetType().ToString() ));
				
				this.data[key] = value;
			}
		}
		
	}
	
	public E Get<E>(object key, E defaultValue = default(E))  {
		return SecureDictionaryAccesor.Get<E>( data, key, defaultValue );
	}
}



/// <summary>
/// The four sequences are read by position: item i of each one describes the same key.
/// </summary>
public abstract class BackendInitDataSet {
	public abstract IEnumerable<object> GetKeys();
	public abstract IEnumerable<Type> GetTypes();
	public abstract IEnumerable<object> GetDefaults();
	public abstract IEnumerable<bool> GetMandatories();
}
