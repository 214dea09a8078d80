namespace Verso
{
	//A piece of work for a task processor: the processor gets it back, in order,
	//on the thread of the task queue it was added to.
	public class Task
	{
		internal ITaskProcessor processor;
		public byte taskId;
		public object data;

		/// <summary>
		/// Internal, so only the library creates tasks, each bound to the processor that gets it
		/// back.
		/// </summary>
		internal Task(ITaskProcessor processor, byte taskId, object data)
		{
			this.processor = processor;
			this.taskId = taskId;
			this.data = data;
		}
	}
}
