/*
 * Carries either a result or the exception that replaced it. Ok is true whenever Exception is
 * null, including when a null exception is passed to the exception constructor.
 */
using System;

namespace CyteTec.Concurrent
{
	public class CoroutineResult<T>
	{
		public CoroutineResult (Exception exception)
		{
			Result = default(T);
			Exception = exception;
		}
		
		public CoroutineResult (T result)
		{
			Result = result;
			Exception = null;
		}

		public T Result {
			get;
			private set;
		}

		public Exception Exception {
			get;
			private set;
		}

		public bool Ok {
			get {
				return null == Exception;
			}
		}
	}
}
