/*
 * Each public method opens a message with its ClientMessageCode through
 * NetworkMessage.CreateMessage. It writes its fields with BinaryWriter in a fixed order and closes
 * through GetMessageBytes. The field order and sizes are the whole contract with the reader, so
 * changing one means changing both sides. Ints take four bytes and bools one byte.
 */
using System.IO;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
	/// <summary>
	/// Builds the messages the client sends to the game server. Each is a one-message reliable batch:
	/// byte 1 (reliable), byte 1 (count), u16 ClientMessageCode, then the payload (little-endian; strings length-prefixed UTF-8,
	/// points as three floats X, Y, Z).
	/// </summary>
	public static class TatamiMessage
	{
		// Connection /////////////////////////////////////////////////////////

		public static byte[] GetPingMessage()
		{
			// Ping, Pong and Ready carry no payload, only the header.
			return GetMessageBytes(CreateMessage(ClientMessageCode.Ping));
		}

		public static byte[] GetPongMessage()
		{
			return GetMessageBytes(CreateMessage(ClientMessageCode.Pong));
		}

		public static byte[] GetAuthRequestMessage(int id, string token)
		{
			BinaryWriter writer = CreateMessage(ClientMessageCode.AuthRequest);
			writer.Write(id);
			// BinaryWriter throws on a null string, so null is sent as an empty string. An id of 5
			// with the token "ab" gives a payload of 4 + 1 + 2 = 7 bytes: the int, the length
			// prefix and the characters.
			writer.Write(token ?? string.Empty);
			return GetMessageBytes(writer);
		}

		// Matchmaking ////////////////////////////////////////////////////////

		/// <summary>
		/// Asks for a game; classId is the mercenary class to play with, empty for observers
		/// </summary>
		public static byte[] GetMatchmakingRequestMessage(GameMode gameMode, GameUserMode gameUserMode, string classId)
		{
			BinaryWriter writer = CreateMessage(ClientMessageCode.MatchmakingRequest);
			// Each enum is cast to one byte, so only values 0 to 255 go through unchanged.
			writer.Write((byte) gameMode);
			writer.Write((byte) gameUserMode);
			writer.Write(classId ?? string.Empty);
			return GetMessageBytes(writer);
		}

		public static byte[] GetReadyMessage()
		{
			return GetMessageBytes(CreateMessage(ClientMessageCode.Ready));
		}

		// Player input ///////////////////////////////////////////////////////

		public static byte[] GetUserControlUpdateMessage(byte userControl, byte userControlState)
		{
			BinaryWriter writer = CreateMessage(ClientMessageCode.UserControlUpdate);
			writer.Write(userControl);
			writer.Write(userControlState);
			return GetMessageBytes(writer);
		}

		/// <summary>
		/// Joystick state: angle in 1/256 turns, value 0 (released) or 255 (pushed)
		/// </summary>
		public static byte[] GetUserJoystickControlUpdateMessage(byte userControl, byte userControlState, byte angle, byte value)
		{
			// The angle is one byte of a turn: 64 is 64/256, a quarter turn.
			BinaryWriter writer = CreateMessage(ClientMessageCode.UserJoystickControlUpdate);
			writer.Write(userControl);
			writer.Write(userControlState);
			writer.Write(angle);
			writer.Write(value);
			return GetMessageBytes(writer);
		}

		public static byte[] GetUserInputFireMessage(bool special, bool autoaim, Point target)
		{
			BinaryWriter writer = CreateMessage(ClientMessageCode.UserInputFire);
			// Each bool is one byte, written before the 12-byte target point.
			writer.Write(special);
			writer.Write(autoaim);
			WritePoint(writer, target);
			return GetMessageBytes(writer);
		}

		public static byte[] GetUserInputFireUpdateMessage(bool special, Point target)
		{
			BinaryWriter writer = CreateMessage(ClientMessageCode.UserInputFireUpdate);
			writer.Write(special);
			WritePoint(writer, target);
			return GetMessageBytes(writer);
		}

		/// <summary>
		/// Three floats, 12 bytes: x, then z, then the pitch.
		/// </summary>
		public static byte[] GetCameraTargetPositionMessage(float x, float z, float pitch)
		{
			BinaryWriter writer = CreateMessage(ClientMessageCode.CameraTargetPosition);
			writer.Write(x);
			writer.Write(z);
			writer.Write(pitch);
			return GetMessageBytes(writer);
		}

		public static byte[] GetDeploymentPositionMessage(Point position)
		{
			BinaryWriter writer = CreateMessage(ClientMessageCode.DeploymentPosition);
			WritePoint(writer, position);
			return GetMessageBytes(writer);
		}

		// Observers //////////////////////////////////////////////////////////

		public static byte[] GetObserverStartMessage(int mercenaryId)
		{
			// Observer start and end, death bet and event vote share one layout: the header plus
			// the mercenary id as a four-byte int.
			return GetIdMessage(ClientMessageCode.ObserverStart, mercenaryId);
		}

		public static byte[] GetObserverEndMessage(int mercenaryId)
		{
			return GetIdMessage(ClientMessageCode.ObserverEnd, mercenaryId);
		}

		public static byte[] GetDeathBetMessage(int mercenaryId)
		{
			return GetIdMessage(ClientMessageCode.DeathBet, mercenaryId);
		}

		public static byte[] GetEventTriggerMessage(Point position)
		{
			BinaryWriter writer = CreateMessage(ClientMessageCode.EventTrigger);
			WritePoint(writer, position);
			return GetMessageBytes(writer);
		}

		public static byte[] GetEventVoteMessage(int mercenaryId)
		{
			return GetIdMessage(ClientMessageCode.EventVote, mercenaryId);
		}

		// Private methods ////////////////////////////////////////////////////

		private static byte[] GetIdMessage(ClientMessageCode code, int id)
		{
			BinaryWriter writer = CreateMessage(code);
			writer.Write(id);
			return GetMessageBytes(writer);
		}

		private static BinaryWriter CreateMessage(ClientMessageCode code)
		{
			// The enum code is cast to the unsigned 16-bit code NetworkMessage writes into the
			// header.
			return NetworkMessage.CreateMessage((ushort) code);
		}

		private static byte[] GetMessageBytes(BinaryWriter writer)
		{
			return NetworkMessage.GetMessageBytes(writer);
		}

		private static void WritePoint(BinaryWriter writer, Point point)
		{
			// Always written in the order X, Y, Z.
			writer.Write(point.X);
			writer.Write(point.Y);
			writer.Write(point.Z);
		}
	}
}
