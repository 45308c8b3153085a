/*
 * Stores deferred actions with their captured arguments and replays them oldest first. Every
 * change to the list raises onQueueUpdated so listeners can follow Count.
 */
using System;
using System.Collections.Generic;


namespace CyteTec.Collections
{
	public class RedoAction
	{
		object[] parameters;
		Action<object[]> action;

		public RedoAction( Action<object[]> action, params object[] parameters)
		{
			this.action = action;
			this.parameters = parameters;
		}

		public void Redo()
		{
			action(parameters);
		}
	}

	public class RedoQueue
	{
		List<RedoAction> actions;
		
		public event EventHandler onQueueUpdated;

		public RedoQueue()
		{
			actions = new List<RedoAction>();
		}

		public void Clear()
		{
			actions.Clear();
			Updated();
		}

		public int Count 
		{
			get {
				return actions.Count;
			}
		}

		public void RegisterRedoAction( RedoAction redoAction )
		{
			actions.Add(redoAction);
			Updated();
		}

		public void UnregisterRedoAction()
		{
			if (Count > 0)
			{
				// Removes the most recently registered action, which is the opposite end from the
				// one Redo and Dequeue take.
				actions.RemoveAt(Count-1);
				Updated();
			}
		}

		public void Redo()
		{
			if (Count > 0 ) {
				RedoAction action = actions[0];
				actions.RemoveAt(0);
				// The action is removed before it runs, so an action that registers itself again
				// is appended at the back rather than replayed twice.
				action.Redo();
			}
			// Raised even when the queue was already empty.
			Updated();
		}

		void Updated()
		{
			if (null != onQueueUpdated)
			{
				onQueueUpdated(this,EventArgs.Empty);
			}
		}

		public RedoAction Dequeue() {
			// Returns null on an empty queue and, unlike Redo, fires no event in that case.
			RedoAction result = null;
			if (Count > 0 ) {
				result = actions[0];
				actions.RemoveAt(0);
				Updated();
			}
			return result;
		}
	}
}
