using System;

namespace CyteTec.Concurrent
{
	/// <summary>
	/// Repeats an action while its loop condition holds (and repetitions remain; 0 repetitions: no end), doing it
	/// only when its do condition allows. One work at a time: a queued work holds its queue until Finished.
	/// </summary>
	public class TaskActionAutoLoop
	{
		public int repetitions;
		public long periodMilliseconds;
		public int done { get; private set; }

		private readonly TaskQueue taskQueue;
		private readonly TaskAction action;
		private readonly EventHandler<TaskQueueEventArgs> onMessage;
		private readonly Func<bool> loopCondition;
		private readonly Func<bool> doCondition;
		private bool working;

		public TaskActionAutoLoop(TaskQueue taskQueue, TaskAction action, int repetitions, long periodMilliseconds,
		                          EventHandler<TaskQueueEventArgs> onMessage, Func<bool> loopCondition, Func<bool> doCondition) {
			this.taskQueue = taskQueue;
			this.action = action;
			this.repetitions = repetitions;
			this.periodMilliseconds = periodMilliseconds;
			this.onMessage = onMessage;
			this.loopCondition = loopCondition;
			this.doCondition = doCondition;
		}

		public bool IsLooping {
			get { return (loopCondition == null || loopCondition()) && (repetitions <= 0 || done < repetitions); }
		}

		/// <summary>
		/// Does the work when allowed (queued, or at once without a queue); tells the milliseconds until the
		/// next try, or -1 when the loop is over.
		/// </summary>
		public long DoWork() {
			if (!IsLooping) {
				return -1L;
			}
			if (!working && (doCondition == null || doCondition())) {
				done++;
				if (taskQueue != null) {
					working = true;
					taskQueue.EnqueueTask(new Task(this, action, onMessage));
				} else {
					action.DoWork();
				}
			}
			return IsLooping ? periodMilliseconds : -1L;
		}

		/// <summary>
		/// The work is over: its queue goes on with the next task.
		/// </summary>
		public void Finished() {
			if (working) {
				working = false;
				taskQueue.TaskMessageBroadcast(this, TaskQueueEventArgs.Empty);
			}
		}
	}
}
