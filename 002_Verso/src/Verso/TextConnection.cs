using System;
using System.IO;
using System.Text;

namespace Verso
{
	//Reads and writes lines of text, ended by lineSeparator, over a connection.
	//It listens to the connection while OnTextReceived has handlers: when the last one
	//is removed, the bytes it had read past the last line go back to the connection.
	public class TextConnection
	{
		private Connection connection;
		private Encoding encoding;
		private string lineSeparator;
		private byte[] separatorBytes;
		private int maxLength;

		private MemoryStream pending = new MemoryStream();

		private TextReceivedHandler textReceived;

		private bool listening = false;

		public TextConnection(Connection connection, Encoding encoding, string lineSeparator, int maxLength)
		{
			this.connection = connection;
			this.encoding = encoding;
			this.lineSeparator = lineSeparator;
			// Lines are split on the separator's encoded bytes, before any decoding.
			this.separatorBytes = encoding.GetBytes(lineSeparator);
			this.maxLength = maxLength;
		}

		public delegate void TextReceivedHandler(TextConnection textConnection, string text);

		public event TextReceivedHandler OnTextReceived
		{
			add
			{
				// The connection is listened to once, however many handlers are added.
				textReceived += value;
				if (!listening)
				{
					listening = true;
					this.connection.OnDataReceived += this.Connection_OnDataReceived;
				}
			}
			remove
			{
				textReceived -= value;
				if (textReceived == null && listening)
				{
					listening = false;
					this.connection.OnDataReceived -= this.Connection_OnDataReceived;
				}
			}
		}

		public void SendText(string text, bool flush)
		{
			byte[] data = this.encoding.GetBytes(text + this.lineSeparator);
			this.connection.Send(data, 0, data.Length, flush);
		}

		private void Connection_OnDataReceived(Connection connection, byte[] data)
		{
			pending.Write(data, 0, data.Length);

			// GetBuffer returns the stream's own array, which can be longer than Length; only the
			// first length bytes count.
			byte[] buffer = pending.GetBuffer();
			int length = (int)pending.Length;
			int lineStart = 0;
			int i = 0;

			// listening is checked again after each line because a handler may remove itself. The
			// lines after that one are left for the next reader.
			while (listening && i <= length - separatorBytes.Length)
			{
				if (IsSeparatorAt(buffer, i))
				{
					// The text leaves out the separator; two separators in a row give an empty
					// line.
					string text = this.encoding.GetString(buffer, lineStart, i - lineStart);
					i += separatorBytes.Length;
					lineStart = i;

					if (this.textReceived != null)
					{
						this.textReceived(this, text);
					}
				}
				else
				{
					i++;
				}
			}

			int remaining = length - lineStart;

			if (!listening)
			{
				//Nobody reads text any more: what follows the last line belongs to the next reader
				if (remaining > 0)
				{
					byte[] rest = new byte[remaining];
					Buffer.BlockCopy(buffer, lineStart, rest, 0, remaining);
					this.connection.PutBack(rest);
				}
				pending.SetLength(0);
				return;
			}

			// Only what follows the last separator counts here. More than maxLength bytes without
			// one closes the connection.
			if (remaining > this.maxLength)
			{
				//A line longer than allowed: the peer is not speaking this protocol
				pending.SetLength(0);
				this.connection.Close();
				return;
			}

			// Copied out first because buffer is pending's own array, which SetLength and Write
			// reuse.
			byte[] left = new byte[remaining];
			Buffer.BlockCopy(buffer, lineStart, left, 0, remaining);
			pending.SetLength(0);
			pending.Write(left, 0, remaining);
		}

		/// <summary>
		/// The caller keeps index plus the separator's length within the data.
		/// </summary>
		private bool IsSeparatorAt(byte[] buffer, int index)
		{
			for (int j = 0; j < separatorBytes.Length; j++)
			{
				if (buffer[index + j] != separatorBytes[j])
					return false;
			}
			return true;
		}
	}
}
