/*
 * Copies every item of a sequence into a collection in enumeration order. A null source or target
 * throws ArgumentNullException, and duplicates follow the target's Add rules.
 */
using System;
using System.Collections.Generic;

public class CollectionUtil {
	
	public static void AddAll<T,U>( IEnumerable<T> from, ICollection<U> to) where T : U {
		if (null == from)
			throw new ArgumentNullException("from");
			
		if (null == to)
			throw new ArgumentNullException("to");
			
		using (IEnumerator<T> it = from.GetEnumerator()) 
		{
			while (it.MoveNext()) 
			{
				to.Add(it.Current);
			}
		}
	}
}
