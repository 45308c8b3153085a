using System.Collections.Generic;

/// <summary>
/// This class represents a dictionary of objects.
/// The inner values are of type <code>object</code>, so the <code>Get</code> method serves to query the inner values as certain type <code>T</code>.
/// 
/// Exceptions can be thrown if <code>Get</code> RTTI fails.
/// </summary>
/// <version>2013.03.14</version>
public class DictionaryObject<E> : Dictionary<E, object> {
	public DictionaryObject() : base()  {}

	public T Get<T>( E key )
	{
		return ( this.ContainsKey ( key ) ? (T) this[key] : default(T));
	}
}
