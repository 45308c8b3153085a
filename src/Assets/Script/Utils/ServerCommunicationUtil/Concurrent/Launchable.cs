using System.Collections.Generic;

namespace CyteTec.Concurrent
{
	/// <summary>
	/// State of a launched work: reset, launched and going on, shown, finished.
	/// </summary>
	public enum LaunchState { Reset, OnGoing, Show, Finished }

	/// <summary>
	/// A work launched with its parameters, which it takes up in its own time (its next Update).
	/// </summary>
	public interface ILaunchable
	{
		void Launch(IEnumerable<object> parameters);
	}

	/// <summary>
	/// A launched work whose state can be watched and reset.
	/// </summary>
	public interface ILaunchObserver
	{
		void Reset();
		LaunchState GetState();
	}
}
