/*
 * Checks the AMF3 encoder, decoder and object connection. One test encodes a dictionary holding
 * many value kinds and decodes it back. Two tests feed hand-built byte streams straight to the
 * decoder, and one sends objects both ways over a connected pair. Every decode goes through the
 * Decode helper, which fails the test instead of hanging when the decoder stalls.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Verso;
using Verso.Protocols.AMF3;
using Xunit;

namespace Outpost.Tests.Verso
{
	public class Amf3Tests
	{
		/// <summary>
		/// Decode blocks until enough bytes arrive, so it runs on a pool thread; a truncated or
		/// misread stream then fails the 20-second wait instead of hanging the test run.
		/// </summary>
		private static object Decode(byte[] data)
		{
			var decoder = new AMF3Decoder();
			decoder.AddData(data);
			var decoding = System.Threading.Tasks.Task.Run(() => decoder.Decode());
			Assert.True(decoding.Wait(20000), "decoder waits for more bytes");
			return decoding.Result;
		}

		[Fact]
		public void EncoderAndDecoderRoundTripEveryType()
		{
			var date = new DateTime(2021, 3, 4, 5, 6, 7, 890);
			// Integers from -0x10000000 to 0xFFFFFFF fit the 29-bit integer type and come back as
			// int, so 5u returns as 5. Wider values come back as doubles, the float returns as a
			// double, and the Guid returns as null.
			var obj = new Dictionary<string, object>
			{
				["null"] = null, ["no"] = false, ["yes"] = true,
				["ints"] = new List<object> { 0, 127, 128, 16383, 16384, 0x1FFFFF, 0x200000, 0xFFFFFFF, -1, -0x10000000, 5u },
				["bigInts"] = new object[] { 0x10000000, int.MaxValue, -0x10000001, uint.MaxValue }, // beyond U29: doubles
				["double"] = -1.5e300, ["float"] = 0.25f,
				["text"] = "", ["utf8"] = "ÀB✓ 𝄞",
				["date"] = date,
				["nested"] = new Dictionary<string, object> { ["list"] = new List<object> { "a", new List<object>() } },
				["other"] = Guid.Empty, // not an AMF3 type: null
			};
			var back = (Dictionary<string, object>)Decode(new AMF3Encoder().Encode(obj));

			Assert.Equal(obj.Keys, back.Keys);
			Assert.Null(back["null"]);
			Assert.Equal(false, back["no"]);
			Assert.Equal(true, back["yes"]);
			Assert.Equal(new List<object> { 0, 127, 128, 16383, 16384, 0x1FFFFF, 0x200000, 0xFFFFFFF, -1, -0x10000000, 5 }, back["ints"]);
			Assert.Equal(new List<object> { (double)0x10000000, (double)int.MaxValue, (double)-0x10000001, (double)uint.MaxValue }, back["bigInts"]);
			Assert.Equal(-1.5e300, back["double"]);
			Assert.Equal(0.25, back["float"]);
			Assert.Equal("", back["text"]);
			Assert.Equal("ÀB✓ 𝄞", back["utf8"]);
			Assert.Equal(date, back["date"]);
			var nested = (Dictionary<string, object>)back["nested"];
			Assert.Equal(new List<object> { "a", new List<object>() }, nested["list"]);
			Assert.Null(back["other"]);
		}

		[Fact]
		public void DecoderReadsADateReferenceBeyondOneByte()
		{
			// An array of 65 equal inline dates, then a reference to date 64 (U29D header 128: two bytes)
			var bytes = new List<byte> { 9, 0x81, 0x05, 1 }; // array, 66 dense items, no associative part
			// Each date is marker 8, then header 1 (low bit set: inline), then 1000.0 milliseconds
			// as an eight-byte double with its bytes reversed from BitConverter's order.
			byte[] time = BitConverter.GetBytes(1000.0).Reverse().ToArray();
			for (int i = 0; i < 65; i++)
			{
				bytes.AddRange(new byte[] { 8, 1 });
				bytes.AddRange(time);
			}
			// 0x81 0x00 reads as (1 << 7) | 0 = 128; the clear low bit marks a reference, and 128
			// >> 1 = 64 is the table index.
			bytes.AddRange(new byte[] { 8, 0x81, 0x00 });
			var list = (List<object>)Decode(bytes.ToArray());
			// The array header 0x81 0x05 gives (1 << 7) | 5 = 133, inline with 133 >> 1 = 66
			// items. All dates are equal, so the referenced entry decodes to one second past the
			// epoch.
			Assert.Equal(66, list.Count);
			Assert.Equal(new DateTime(1970, 1, 1, 0, 0, 1), list[65]);
		}

		[Fact]
		public void DecoderReadsByteArraysVectorsAndDictionariesAndWhatFollowsThem()
		{
			var bytes = new List<byte> { 9, 0x0D, 1 }; // array of 6 dense items
			bytes.AddRange(new byte[] { 12, 0x05, 7, 8 }); // ByteArray [7, 8]
			// A vector header gives (count << 1) | 1 and then a fixed-length byte. Here 0x05 means
			// two four-byte big-endian ints: FF FF FF FE is -2 and 00 00 01 00 is 256.
			bytes.AddRange(new byte[] { 13, 0x05, 0, 0xFF, 0xFF, 0xFF, 0xFE, 0, 0, 1, 0 }); // Vector.<int> [-2, 256]
			bytes.AddRange(new byte[] { 14, 0x03, 0, 0xFF, 0xFF, 0xFF, 0xFE }); // Vector.<uint> [4294967294]
			bytes.AddRange(new byte[] { 15, 0x03, 1 }); // Vector.<Number> [0.5], fixed
			bytes.AddRange(BitConverter.GetBytes(0.5).Reverse());
			bytes.AddRange(new byte[] { 16, 0x03, 0, 0x01, 6, 0x03, (byte)'x' }); // Vector.<*> ["x"]
			// Marker 17 is followed by the count, a weak-keys byte, the key (integer marker 4,
			// value 1) and the value. With this item last, a decoder that misreads any earlier
			// item's length cannot reach it.
			bytes.AddRange(new byte[] { 17, 0x03, 0, 4, 1, 6, 0x03, (byte)'y' }); // Dictionary {1: "y"}
			var list = (List<object>)Decode(bytes.ToArray());
			Assert.Equal(new byte[] { 7, 8 }, list[0]);
			Assert.Equal(new List<object> { -2, 256 }, list[1]);
			Assert.Equal(new List<object> { 4294967294u }, list[2]);
			Assert.Equal(new List<object> { 0.5 }, list[3]);
			Assert.Equal(new List<object> { "x" }, list[4]);
			Assert.Equal("y", ((Dictionary<object, object>)list[5])[1]);
		}

		[Fact]
		public void ObjectChannelCarriesObjectsBothWays()
		{
			var leftGot = new BlockingCollection<object>();
			var rightGot = new BlockingCollection<object>();
			var (a, b) = Loopback.Pair();
			var left = new AMF3Connection(new Connection(a));
			var right = new AMF3Connection(new Connection(b));
			left.OnObjectReceived += (c, o) => leftGot.Add(o);
			// The right side answers each object with ["ack", object], so the left queue shows
			// both delivery and reply order.
			right.OnObjectReceived += (c, o) => { rightGot.Add(o); c.SendObject(new List<object> { "ack", o }); };

			left.SendObject(new Dictionary<string, object> { ["n"] = 1 });
			left.SendObject("second");
			Assert.Equal(new Dictionary<string, object> { ["n"] = 1 }, Loopback.Next(rightGot));
			Assert.Equal("second", Loopback.Next(rightGot));
			Assert.Equal(new List<object> { "ack", new Dictionary<string, object> { ["n"] = 1 } }, Loopback.Next(leftGot));
			Assert.Equal(new List<object> { "ack", "second" }, Loopback.Next(leftGot));
			left.connection.Close();
		}
	}
}
