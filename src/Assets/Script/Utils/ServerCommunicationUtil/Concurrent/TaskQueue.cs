using System;
using System.Collections.Generic;

namespace CyteTec.Concurrent
{
	public interface Identificable
	{
		string GetId();
	}

	public class TaskQueueEventArgs : EventArgs
	{
		public static readonly new TaskQueueEventArgs Empty = new TaskQueueEventArgs();
	}

	/// <summary>
	/// A piece of work with its parameters.
	/// </summary>
	public class TaskAction
	{
		public Action<Dictionary<string, object>> action { get; private set; }
		public Dictionary<string, object> parameters { get; private set; }

		public TaskAction(Action<Dictionary<string, object>> workToBeDone, Dictionary<string, object> parameters = null) {
			this.action = workToBeDone;
			this.parameters = parameters ?? new Dictionary<string, object>();
		}

		public void DoWork() {
			if (action != null) {
				action(parameters);
			}
		}
	}

	/// <summary>
	/// A queued task: its action runs when the queue reaches it, and the queue waits until a
	/// TaskMessageBroadcast says the task is over.
	/// </summary>
	public class Task
	{
		public object owner { get; private set; }
		public TaskAction action { get; private set; }
		public EventHandler<TaskQueueEventArgs> onMessage { get; private set; }

		public Task(object owner, TaskAction action, EventHandler<TaskQueueEventArgs> onMessage = null) {
			this.owner = owner;
			this.action = action;
			this.onMessage = onMessage;
		}
	}

	/// <summary>
	/// Runs its tasks one after the other: the next starts when the current one is broadcast as finished.
	/// </summary>
	public class TaskQueue
	{
		private readonly Queue<Task> tasks = new Queue<Task>();
		private bool isOn;

		private Task Current { get; set; }

		public TaskQueue(bool startsOn) {
			isOn = startsOn;
		}

		public void EnqueueTask(Task task) {
			tasks.Enqueue(task);
			RunNext();
		}

		public void TaskMessageBroadcast(object sender, TaskQueueEventArgs args) {
			Task finished = Current;
			Current = null;
			if (finished != null && finished.onMessage != null) {
				finished.onMessage(sender, args);
			}
			RunNext();
		}

		private void RunNext() {
			if (!isOn || Current != null || tasks.Count == 0) {
				return;
			}
			Current = tasks.Dequeue();
			Current.action.DoWork();
		}
	}

	/// <summary>
	/// Repeats an action every period: DoWork runs it (queued or at once) and tells the milliseconds until the
	/// next run, or -1 when the repetitions are done (0 repetitions: no end).
	/// </summary>
	public class TaskActionLoop
	{
		public int repetitions;
		public int periodMilliseconds;
		public int done { get; private set; }

		private readonly TaskQueue taskQueue;
		private readonly TaskAction action;
		private readonly EventHandler<TaskQueueEventArgs> onMessage;

		public TaskActionLoop(TaskQueue taskQueue, TaskAction action, int repetitions, int periodMilliseconds,
		                      EventHandler<TaskQueueEventArgs> onMessage, object owner) {
			this.taskQueue = taskQueue;
			this.action = action;
			this.repetitions = repetitions;
			this.periodMilliseconds = periodMilliseconds;
			this.onMessage = onMessage;
		}

		public long DoWork(bool enqueue) {
			if (repetitions > 0 && done >= repetitions) {
				return -1L;
			}
			done++;
			if (enqueue && taskQueue != null) {
				taskQueue.EnqueueTask(new Task(this, action, onMessage));
			} else {
				action.DoWork();
			}
			return (repetitions > 0 && done >= repetitions) ? -1L : periodMilliseconds;
		}
	}
}
