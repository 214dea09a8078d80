/*
 * Serialises a .NET value into AMF3 bytes. Encode starts a fresh MemoryStream that the Write
 * helpers append to. WriteData picks a type marker by runtime type and recurses for list, array
 * and dictionary contents. No reference tables are kept, so every string, array, date and object
 * is written inline.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace Verso.Protocols.AMF3
{
	public class AMF3Encoder
	{
		private MemoryStream stream;
		
		private byte ReadByte()
		{
			return 0;
		}

		private void WriteByte(byte b)
		{
			stream.WriteByte(b);
		}
		
		public byte[] Encode(object obj)
		{			
			stream = new MemoryStream();
			WriteData(obj);			
			return stream.ToArray();
		}		
		
		private void WriteData(object data)
		{
			if (data == null)
			{
				WriteByte(1); //Null
			}
			else if (data is bool)
			{
				if ((bool)data == false)
					WriteByte(2); //Boolean false
				else
					WriteByte(3); //Boolean true
			}
			else if (data is int && (int)data >= -0x10000000 && (int)data <= 0xFFFFFFF)
			{
				WriteByte(4); //Integer
				WriteInt((int)data);
			}
			else if (data is uint && (uint)data <= 0xFFFFFFF)
			{
				WriteByte(4); //Integer
				WriteInt((int)(uint)data);
			}
			else if (data is double)
			{
				WriteByte(5); //Double
				WriteFloat((double)data);
			}
			else if (data is float || data is int || data is uint) //ints beyond 29 bits go as double
			{
				WriteByte(5); //Double
				WriteFloat(Convert.ToDouble(data));
			}
			else if (data is string)
			{
				WriteByte(6); //String
				WriteString((string)data);
			}
			else if (data is DateTime)
			{
				WriteByte(8); //Date
				WriteDate((DateTime)data);
			}
			else if (data is List<object>)
			{
				WriteByte(9); //Array
				WriteArray((List<object>)data);
			}
			else if (data is System.Array)
			{
				WriteByte(9); //Array
				WriteSystemArray((System.Array)data);
			}			
			else if (data is Dictionary<string, object>)
			{
				WriteByte(10); //Object
				WriteObject((Dictionary<string, object>)data);
			}
			else WriteByte(1); //Null
		}
		
		/// <summary>
		/// Writes the 29-bit variable-length form ReadInt expects, with 7 bits per byte, the top
		/// bit flagging continuation, and a full 8-bit last byte when four bytes are needed.
		/// Example: 300 gives (300&gt;&gt;7)+128 = 0x82, then 300&amp;0x7F = 0x2C.
		/// </summary>
		private void WriteInt(int data)
		{
			if(data < 0)
			{
				WriteByte((byte)(data >> 22));		
				WriteByte((byte)(((data & 0x3FFFFF) >> 15) | 128));
				WriteByte((byte)(((data & 0x7FFF) >> 8)|128));
				WriteByte((byte)(data & 0xFF));				
			}else if (data <= 0x7F)
			{
				WriteByte((byte)data);
			}else if (data <= 0x3FFF)
			{
				WriteByte((byte)((data>>7) + 128));
				WriteByte((byte)(data & 0x7F));
			}else if (data <= 0x1FFFFF)
			{
				WriteByte((byte)((data >> 14)+128));
				WriteByte((byte)(((data & 0x3FFF) >> 7)+128));
				WriteByte((byte)(data & 0x7F));
			}else if (data <= 0xFFFFFFF)
			{
				WriteByte((byte)((data >> 22)+128));
				WriteByte((byte)(((data & 0x3FFFFF) >> 15)+128));
				WriteByte((byte)(((data & 0x7FFF) >> 8)+128));
				WriteByte((byte)(data & 0xFF));
			}			
		}	
		
		private void WriteFloat(double data)
		{
			Int64 value = BitConverter.DoubleToInt64Bits(data);
      		// Emits the bit pattern's bytes from index 7 of BitConverter.GetBytes down to 0;
      		// ReadFloat treats the first byte as the most significant.
      		for (int i=0; i<8; i++) WriteByte(BitConverter.GetBytes(value)[(7-i)]);			
		}

		private void WriteString(string data)
		{
			int i;
			byte[] bytes = Encoding.UTF8.GetBytes(data);
			int len = bytes.Length;
			// The header is byte length*2+1, with the low bit marking an inline string; "hi" gives
			// 5.
			this.WriteInt(len*2 +1);
			
			for (i=0; i<len; i++) this.WriteByte(bytes[i]);
		}

		private void WriteDate(DateTime data)
		{
			DateTime zeroUnixTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
			
			TimeSpan ts = data.Subtract(zeroUnixTime);
			
			double mstime = ts.TotalMilliseconds;
			
			// 0x01, read as a one-byte integer, marks the date as inline with no reference index.
			WriteByte(0x1);
			this.WriteFloat(mstime);
		}
		
		private void WriteArray(List<object> data)
		{
			int len = data.Count;
			this.WriteInt((len*2) + 1);
			this.WriteByte(0x1);
			for (int i=0; i<len; i++) this.WriteData(data[i]);
			
		}
		
		private void WriteSystemArray(System.Array data)
		{
			int len = data.Length;
			this.WriteInt((len*2) + 1);
			this.WriteByte(0x1);
			for (int i=0; i<len; i++) this.WriteData(data.GetValue(i));
			
		}		
		
		private void WriteObject(Dictionary<string, object> data)
		{
			// ReadObject reads 11 as an inline object (low bit) with inline traits (next bit); the
			// empty string that follows is the class name.
			this.WriteInt(11);
			this.WriteString("");

			foreach (string key in data.Keys)
			{
  				this.WriteString(key);
  				this.WriteData(data[key]);
 			}
			// An empty name ends the member list, which is where ReadObject stops.
			this.WriteString("");
		}
		

	}
}
