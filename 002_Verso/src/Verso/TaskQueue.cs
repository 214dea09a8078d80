using System;
using System.Threading;
using System.Collections.Generic;

namespace Verso
{
	//Runs the tasks added to it one after the other, in the order they were added,
	//on a thread of its own that lives while there are tasks waiting.
	public class TaskQueue
	{
		private LinkedList<Task> tasks = new LinkedList<Task>();

		private bool running = false;

		private object sync = new object();

		public void AddTask(Task task)
		{
			lock (sync)
			{
				tasks.AddLast(task);
				Run();
			}
		}

		//The task goes before every waiting one (used to hand back data that was read ahead)
		internal void AddTaskFirst(Task task)
		{
			lock (sync)
			{
				tasks.AddFirst(task);
				Run();
			}
		}

		private void Run()
		{
			if (running == false)
			{
				// Set under the lock before the thread starts, so only one worker runs and tasks
				// keep their order.
				running = true;
				Thread thread = new Thread(new ThreadStart(PerformTasks));
				thread.IsBackground = true;
				thread.Start();
			}
		}

		private void PerformTasks()
		{
			while (true)
			{
				Task task;
				lock (sync)
				{
					if (tasks.Count == 0)
					{
						// Cleared under the same lock AddTask takes, so a task added as the queue
						// empties starts a new thread instead of being left behind.
						running = false;
						return;
					}
					task = tasks.First.Value;
					tasks.RemoveFirst();
				}

				try
				{
					// The task runs outside the lock, so it may add tasks to this queue itself.
					task.processor.PerformTask(task);
				}
				catch (Exception e)
				{
					// The error is logged and the loop goes on, so one failing task doesn't stop
					// the ones after it.
					Console.Error.WriteLine("[TaskQueue.PerformTasks] " + e);
				}
			}
		}
	}
}
