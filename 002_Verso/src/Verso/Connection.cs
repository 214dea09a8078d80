using System;
using System.IO;
using System.Threading;
using System.Net.Sockets;

namespace Verso
{
	//A byte stream over a connected socket (plain, or through a stream such as an SslStream).
	//Reading starts when the first OnDataReceived handler is added; received data and the
	//close are handed to the handlers, in order, on the thread of the connection's task queue.
	public class Connection : ITaskProcessor
	{
		private const byte TASK_DATA = 1;
		private const byte TASK_CLOSED = 2;

		/// <summary>
		/// Read chunk size; each data task carries at most this many bytes.
		/// </summary>
		private const int BUFFER_SIZE = 8192;

		private Socket socket;
		private Stream stream;

		private TaskQueue taskQueue = new TaskQueue();

		private MemoryStream outgoing = new MemoryStream();

		/// <summary>
		/// reading and closed change only under sync.
		/// </summary>
		private bool reading = false;
		private bool closed = false;

		private object sync = new object();
		private object sendSync = new object();

		private DataReceivedHandler dataReceived;

		//A connection over an accepted or connected socket
		public Connection(Socket socket) : this(socket, new NetworkStream(socket, false))
		{
		}

		//A connection that reads and writes through a stream laid over the socket (e.g. TLS)
		public Connection(Socket socket, Stream stream)
		{
			this.socket = socket;
			this.stream = stream;
			//Send(..., flush) decides when bytes leave, so no delaying on the socket
			this.socket.NoDelay = true;
		}

		public delegate void DataReceivedHandler(Connection connection, byte[] data);

		public delegate void ConnectionClosedHandler(Connection connection);

		public event DataReceivedHandler OnDataReceived
		{
			add
			{
				lock (sync)
				{
					dataReceived += value;
				}
				// Called outside the lock. Repeated adds start only one reader, and none after
				// Close.
				StartReading();
			}
			remove
			{
				lock (sync)
				{
					dataReceived -= value;
				}
			}
		}

		public event ConnectionClosedHandler OnConnectionClosed;

		public bool Connected
		{
			get { return !this.closed && this.socket.Connected; }
		}

		public TaskQueue GetTaskQueue()
		{
			return this.taskQueue;
		}

		//Queues length bytes of data for sending; flush sends everything queued
		public void Send(byte[] data, int offset, int length, bool flush)
		{
			lock (sendSync)
			{
				// Sends after Close are dropped without error.
				if (this.closed)
					return;

				outgoing.Write(data, offset, length);

				if (flush)
				{
					try
					{
						// GetBuffer avoids a copy; only the first Length bytes are valid.
						stream.Write(outgoing.GetBuffer(), 0, (int)outgoing.Length);
						stream.Flush();
					}
					catch (Exception)
					{
						// A failed write closes the connection, and the queued bytes are discarded
						// below.
						Close();
					}
					outgoing.SetLength(0);
				}
			}
		}

		public void Close()
		{
			// closed flips once under sync, so the reader thread and a failing send cannot both
			// shut down or queue a second closed task.
			lock (sync)
			{
				if (this.closed)
					return;
				this.closed = true;
			}

			try
			{
				// Shutdown can throw on an already broken socket; the error is ignored so disposal
				// still runs.
				if (socket.Connected)
					socket.Shutdown(SocketShutdown.Both);
			}
			catch (Exception)
			{
			}
			stream.Dispose();
			socket.Close();

			// Queued after any pending data, so handlers see all received data before the close.
			this.taskQueue.AddTask(new Task(this, TASK_CLOSED, null));
		}

		//Data read ahead by a reader that stopped listening goes back to the handlers before any newer data
		internal void PutBack(byte[] data)
		{
			// Goes to the head of the queue, ahead of data already waiting.
			this.taskQueue.AddTaskFirst(new Task(this, TASK_DATA, data));
		}

		private void StartReading()
		{
			lock (sync)
			{
				if (this.reading || this.closed)
					return;
				this.reading = true;
			}

			Thread thread = new Thread(new ThreadStart(ReadingThread));
			thread.IsBackground = true;
			thread.Start();
		}

		private void ReadingThread()
		{
			byte[] buffer = new byte[BUFFER_SIZE];

			while (true)
			{
				int length;
				try
				{
					length = stream.Read(buffer, 0, buffer.Length);
				}
				catch (Exception)
				{
					// A read error is treated like the end of the stream, which closes the
					// connection.
					length = 0;
				}

				if (length <= 0)
					break;

				// Copied because buffer is reused by the next read.
				byte[] data = new byte[length];
				Buffer.BlockCopy(buffer, 0, data, 0, length);
				this.taskQueue.AddTask(new Task(this, TASK_DATA, data));
			}

			Close();
		}

		void ITaskProcessor.PerformTask(Task task)
		{
			switch (task.taskId)
			{
				case TASK_DATA:
					// A local copy, so a concurrent remove cannot null the handler between the
					// check and the call.
					DataReceivedHandler handler = this.dataReceived;
					if (handler != null)
					{
						handler(this, (byte[])task.data);
					}
					break;

				case TASK_CLOSED:
					if (this.OnConnectionClosed != null)
					{
						this.OnConnectionClosed(this);
					}
					break;
			}
		}
	}
}
