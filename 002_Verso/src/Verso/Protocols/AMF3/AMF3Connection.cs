/*
 * Turns a Connection's byte stream into decoded AMF3 values and sends values encoded the same way.
 * Received chunks go to an AMF3Decoder. A background thread decodes one value at a time and queues
 * each one as a task on the connection's task queue, and PerformTask then raises OnObjectReceived.
 * When the connection closes, both handlers are detached and the decoder is closed, so the thread
 * ends once the buffered bytes are used up.
 */
using System;
using System.Threading;

namespace Verso.Protocols.AMF3
{
	public class AMF3Connection : ITaskProcessor
	{
		private const byte TASK_OBJECT = 1;

		public Connection connection;
		private AMF3Encoder encoder;
		private AMF3Decoder decoder;
		
		public AMF3Connection(Connection connection)
		{
			this.connection = connection;
			connection.OnDataReceived += this.Connection_OnDataReceived;
			connection.OnConnectionClosed += this.Connection_OnConnectionClosed;
			encoder = new AMF3Encoder();
			decoder = new AMF3Decoder();
			
			// Background thread, so a decoder still polling for bytes does not keep the process
			// alive.
			Thread thread = new Thread(new ThreadStart(DecodingThread));
			thread.IsBackground = true;
			thread.Start();
		}

		private void DecodingThread()
		{
			try
			{
				while (true)
				{
					object obj = decoder.Decode();

					// Values are handed over as tasks instead of being raised here, so listeners
					// run from the task queue and not on this thread.
					connection.GetTaskQueue().AddTask(new Task(this, TASK_OBJECT, obj));
				}
			}
			catch (ObjectDisposedException)
			{
				//the connection closed and its data is decoded
			}
		}

		public void PerformTask(Task task)
		{
			switch (task.taskId)
			{
				case TASK_OBJECT:
					if (this.OnObjectReceived != null)
					{
						this.OnObjectReceived(this, task.data);
					}
					break;
			}
			}

		private void Connection_OnDataReceived(Connection connection, byte[] data)
		{
			this.decoder.AddData(data);
		}

		private void Connection_OnConnectionClosed(Connection connection)
		{
			connection.OnDataReceived -= this.Connection_OnDataReceived;
			connection.OnConnectionClosed -= this.Connection_OnConnectionClosed;
			this.decoder.Close();
		}

		
		public void SendObject(object obj)
		{
			byte[] data = encoder.Encode(obj);
			connection.Send(data, 0, data.Length, true);
		}
		
		public delegate void ObjectReceivedHandler(AMF3Connection amf3Connection, object obj);
		
		public event AMF3Connection.ObjectReceivedHandler OnObjectReceived;
	}
}
