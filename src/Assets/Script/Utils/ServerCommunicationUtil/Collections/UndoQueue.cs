/*
 * Records undo steps as delegates with captured arguments on a last-in, first-out stack, and Undo
 * replays the newest one. Clear, RegisterUndoAction and Undo raise onStackUpdated afterwards, so
 * listeners can refresh from Count.
 */
using System;
using System.Collections.Generic;

namespace CyteTec.Collections
{
	public class UndoAction
	{
		object[] parameters;
		Action<object[]> action;
		
		public UndoAction( Action<object[]> action, params object[] parameters)
		{
			this.action = action;
			this.parameters = parameters;
		}
		
		public void Undo()
		{
			action(parameters);
		}
	}

	public class UndoStack
	{
		Stack<UndoAction> actions;
		
		public event EventHandler onStackUpdated;

		public UndoStack()
		{
			actions = new Stack<UndoAction>();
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

		public void RegisterUndoAction( UndoAction undoAction )
		{
			actions.Push(undoAction);
			Updated();
		}

		/// <summary>
		/// On an empty stack nothing runs, but the event still fires. Pop, unlike this, raises no
		/// event and throws when the stack is empty.
		/// </summary>
		public void Undo()
		{
			if (Count > 0 ) {
				UndoAction action = actions.Pop();
				action.Undo();
			}
			Updated();
		}

		void Updated()
		{
			if (null != onStackUpdated)
			{
				onStackUpdated(this,EventArgs.Empty);
			}
		}

		public UndoAction Pop() {
			return actions.Pop();
		}
	}
}
