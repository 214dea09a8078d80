/*
 * Builds binary messages in one shared static buffer, so only one message can be built at a time.
 * CreateMessage rewinds the buffer and writes an optional two-byte prefix and a ushort code.
 * Callers append the payload through the returned writer, then GetMessageBytes trims the buffer
 * and copies it out.
 */
using System.IO;

namespace Pellabex.Senso.Model.Net
{
	public static class NetworkMessage
	{
		private static readonly MemoryStream memoryStream = new MemoryStream();
		private static readonly BinaryWriter binaryWriter = new BinaryWriter(memoryStream);

		public static BinaryWriter CreateMessage(GameUpdate update)
		{
			return CreateMessage((ushort) update.MessageCode, false);
		}

		public static BinaryWriter CreateMessage(ushort code, bool prefix = true)
		{
			memoryStream.Position = 0;
			if (prefix)
			{
				binaryWriter.Write((byte) 1);
				binaryWriter.Write((byte) 1);
			}

			binaryWriter.Write(code);
			return binaryWriter;
		}

		public static byte[] GetMessageBytes(BinaryWriter writer)
		{
			// Rewinding does not shrink the stream, so without this a shorter message would keep
			// stale tail bytes from a longer earlier one.
			memoryStream.SetLength(memoryStream.Position);
			return memoryStream.ToArray();
		}
	}
}
