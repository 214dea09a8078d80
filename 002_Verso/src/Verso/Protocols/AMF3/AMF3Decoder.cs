/*
 * Decodes AMF3 values from byte chunks that one thread adds while another thread reads them.
 * AddData queues chunks under a lock. ReadByte takes bytes from them one at a time, polling every
 * millisecond while the queue is empty, and throws ObjectDisposedException once Close has been
 * called and nothing is left. Decode starts fresh string and object reference tables for each
 * top-level value and reads it by its type marker, recursing into nested values.
 */
using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;

namespace Verso.Protocols.AMF3
{
	public class AMF3Decoder
	{
		private Queue<byte[]> incomingData;
		private List<String> stringlist;
		private List<object> objectlist;
		
		private int dataIndex;
		
		private object sync = new object();
		
		/// <summary>
		/// currentData and dataIndex are used only by the reading thread and need no lock; only the
		/// queue and the closed flag are shared.
		/// </summary>
		private byte[] currentData = null;

		private bool closed = false;

		public AMF3Decoder()
		{
			incomingData = new Queue<byte[]>();
		}
	
		private byte ReadByte()
		{			
			if (currentData == null)
			{
				bool dataAvailable = false;
				while (dataAvailable == false)
				{
					lock (sync)
					{
						dataAvailable = incomingData.Count > 0;
						if (!dataAvailable && closed)
							throw new ObjectDisposedException("AMF3Decoder");
					}
					Thread.Sleep(1);
				}
				
				lock (sync)
				{
					currentData = incomingData.Dequeue();
				}
				dataIndex = 0;
			}
			
			byte b = currentData[dataIndex++];
			
			// Dropping a used-up chunk makes the next call dequeue a new one.
			if (dataIndex == currentData.Length)
				currentData = null;
			
			return b;
		}

		public void AddData(byte[] data)
		{
			lock (sync)
			{
				incomingData.Enqueue(data);
			}
		}
		
		//No more data will come: once what was added is read, reading throws ObjectDisposedException
		public void Close()
		{
			lock (sync)
			{
				closed = true;
			}
		}

		public object Decode()
		{
			// Reference indexes count from the start of each top-level value, so the tables are
			// cleared on every call.
			stringlist = new List<String>();
			objectlist = new List<object>();
			return ReadData();
		}
		
		private object ReadData()
		{
			object data = null;
			
			// An unknown marker leaves data null, the same result as undefined or null.
			byte type = this.ReadByte();
			switch (type)
			{
				case 0: //Undefined
					data = null;
					break;
				case 1: //Null
					data = null;
					break;
				case 2: //Boolean false
					data = false;
					break;
				case 3: //Boolean true
					data = true;
					break;
				case 4: //Integer
					data = ReadInt();
					break;
				case 5: //Double
					data = this.ReadFloat();
					break;
				case 6: //String
					data = ReadString();
					break;
				case 8: //Date
					data = ReadDate();
					break;
				case 9: //Array
					data = ReadArray();
					break;
				case 10: //Object
					data = ReadObject();
					break;
				case 7: //XMLDocument
				case 11: //XML string
					data = ReadXMLString();
					break;
				case 12: //ByteArray
					data = ReadByteArray();
					break;
				case 13: //Vector of int
				case 14: //Vector of uint
				case 15: //Vector of double
				case 16: //Vector of objects
					data = ReadVector(type);
					break;
				case 17: //Dictionary
					data = ReadDictionary();
					break;
			}

			return data;
		}
		
		/// <summary>
		/// Reads a variable-length 29-bit integer: up to three bytes give seven bits each while
		/// their high bit is set, and a fourth byte gives a full eight. For example 0x81 0x00 gives
		/// 1*128+0 = 128. With four bytes, bit 28 is the sign bit and is copied into the top three
		/// bits.
		/// </summary>
		private int ReadInt()
		{
			UInt32 d = 0;
			
			UInt32 b;
			UInt32 i;
			UInt32 bc = 0;
			
			do 
			{
				b = this.ReadByte();
				i = b & 128;
				b = b & 127;
				d = (d * 128) + b;
				bc++;
						
			} while (i == 128 && bc < 3);
			
			if (i == 128) d = (d * 256) + this.ReadByte();

			if (bc == 3 && (d & 0x10000000) != 0)
     	        d |= 0xE0000000;

			return (int) d;
		}
		
	    private double ReadFloat()
        {
            // Eight bytes, most significant first, form the IEEE 754 bit pattern.
            Int64 bits = 0;
            for (int i = 0; i < 8; ++i)
                bits = (bits * 256) + this.ReadByte();

            return BitConverter.Int64BitsToDouble(bits);
        }

        private string ReadString()
        {
			int i;
        	
        	// The low bit chooses inline or reference, and the rest is the byte length or the
        	// table index: 7 reads three UTF-8 bytes, while 4 returns stringlist[2].
        	int sref = this.ReadInt();
			int Q = sref & 1;
            int P = sref / 2;

            string str;

			if (Q == 1)
			{     
				byte[] bytes = new byte[P];
  				   for (i=0; i<P; i++) bytes[i] = this.ReadByte();
				str = System.Text.Encoding.UTF8.GetString(bytes);
 				   // Empty strings are not entered in the table, so they take no reference index.
 				   if (str != "") this.stringlist.Add(str);
			} 
			else
			{
				str = this.stringlist[P];
			}
	        return str;
        }
        
        
        private DateTime ReadDate()
        {
        	
        	// An inline date is a double of milliseconds since the Unix epoch, and it is
        	// registered in objectlist.
        	int bref = this.ReadInt();

        	bool Q;
			if ((bref & 1)==1) Q = true; else Q = false;
            
			if (Q) 
			{
				DateTime zeroUnixTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
				double time = this.ReadFloat();
				
				DateTime date = zeroUnixTime.AddMilliseconds(time);
				this.objectlist.Add(date);
				
				return date;
			}
			else return (DateTime) this.objectlist[bref / 2];                   
        	
        }
 
        private List<object> ReadArray()
		{
			List<object> array = new List<object>();

			int i,P;
			
			int aref = this.ReadInt();
            P = aref / 2;
            int Q = aref & 1;
			// The byte after the count is read and discarded before the dense elements.
			this.ReadByte();

			bool b;
			if (Q==1) b = true; else b = false;
			
			if (b) 
			{
                   // The list is registered before its elements are read, so an element that
                   // refers back to it resolves to this same list.
                   this.objectlist.Add(array);
  				   for (i=0; i<P; i++) 
   				   {
   				       array.Add(this.ReadData());
    				   }
				   return array;
			}
			else 
			{
				return (List<object>)this.objectlist[aref/2];
			}

		}

		   
        private Dictionary<string, object> ReadObject()
        {
        	Dictionary<string, object> obj = new Dictionary<string,object>();
        	
        	
			int P;
			
			int oref = this.ReadInt();
			
			bool b1;
			if ((oref & 1)==1) b1 = true; else b1 = false;
		    if (b1) 
			{       
				// An inline object's remaining bits select either an inline class name or a
				// stringlist index; the name is read but not kept.
				P = oref >> 1;
				
				bool b2;
				if ((P & 1)==1) b2 = true; else b2 = false;
				string className;
  				if (b2) 
				{
					className = this.ReadString();
				}
				else 
				{
					className = this.stringlist[P/2];
				}               

				this.objectlist.Add(obj);
				string tref;
				// Members are name/value pairs until an empty name ends the object; values go into
				// a dictionary keyed by name.
				while ((tref = this.ReadString()) != null && tref.Length > 0)
 				{
					obj.Add(tref, this.ReadData());					
 				}
					
 				return obj;
			}
			else 
			{
				return (Dictionary<string,object>)this.objectlist[oref/2];
			}			
        	
        }
        
		private string ReadXMLString()
		{
			
			int sref;
			bool b;
 			sref = this.ReadInt();
			if ((sref & 1)==1) b = true; else b = false;
			if (b) 
			{
				// XML text is stored in the object table, not the string table, so its references
				// index objectlist.
				byte[] bytes = new byte[sref >> 1];
				for (int i = 0; i < bytes.Length; i++) bytes[i] = this.ReadByte();
				string xml = System.Text.Encoding.UTF8.GetString(bytes);
				this.objectlist.Add(xml);
				return xml;
			}
			else
			{
				return (string)this.objectlist[sref/2];
			}
		}        

		private byte[] ReadByteArray()
		{
			int bref = this.ReadInt();
			if ((bref & 1)==1)
			{
				byte[] bytes = new byte[bref >> 1];
				this.objectlist.Add(bytes);
				for (int i = 0; i < bytes.Length; i++) bytes[i] = this.ReadByte();
				return bytes;
			}
			else return (byte[])this.objectlist[bref/2];
		}

		//A vector's items are 4-byte ints or uints, 8-byte doubles, or values after the item type's name
		private List<object> ReadVector(byte type)
		{
			int vref = this.ReadInt();
			// An even ref is a back reference, and ref/2 indexes objectlist.
			if ((vref & 1)==0) return (List<object>)this.objectlist[vref/2];

			List<object> vector = new List<object>();
			this.objectlist.Add(vector);
			this.ReadByte(); //fixed length
			if (type == 16) this.ReadString();
			for (int i = 0; i < vref >> 1; i++)
			{
				if (type == 15) vector.Add(this.ReadFloat());
				else if (type == 16) vector.Add(this.ReadData());
				else
				{
					UInt32 u = 0;
					// Each int or uint is four bytes, most significant first; type 13 casts the
					// same bits to a signed int, so 0xFFFFFFFF becomes -1.
					for (int j = 0; j < 4; j++) u = (u << 8) + this.ReadByte();
					if (type == 13) vector.Add((int)u); else vector.Add(u);
				}
			}
			return vector;
		}

		private Dictionary<object, object> ReadDictionary()
		{
			int dref = this.ReadInt();
			if ((dref & 1)==0) return (Dictionary<object, object>)this.objectlist[dref/2];

			Dictionary<object, object> dictionary = new Dictionary<object, object>();
			this.objectlist.Add(dictionary);
			this.ReadByte(); //weak keys
			// Each entry is a key followed by its value; a repeated key overwrites the earlier
			// entry through the indexer.
			for (int i = 0; i < dref >> 1; i++)
			{
				object key = this.ReadData();
				dictionary[key] = this.ReadData();
			}
			return dictionary;
		}
	}
}
