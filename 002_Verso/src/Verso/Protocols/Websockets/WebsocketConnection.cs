/*
 * Runs a WebSocket connection over a Connection, as either client or server. It starts in text
 * mode through a TextConnection, which exchanges the HTTP upgrade request and reply line by line.
 * Once the handshake succeeds, SwitchToBinary drops the text layer and feeds raw bytes to a
 * byte-at-a-time state machine that rebuilds frames across chunk boundaries. ProcessFrame then
 * raises frame events, assembles fragmented messages, answers pings and handles close, depending
 * on the mode. Outgoing data is framed by SendFrame, and SendMultiFrame splits long messages.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using Verso;

namespace Verso.Protocols.Websockets
{
	public enum WebsocketMode
	{
		/// <summary>
		/// FRAME raises per-frame events, MESSAGE raises events only for whole reassembled
		/// messages, and BOTH raises both.
		/// </summary>
		FRAME,MESSAGE,BOTH
	}
	public class WebsocketConnection 
	{
		private Connection connection;

		private TextConnection textConnection;
		
		private string secWebSocketKey="";
		private string secWebSocketProtocol="";

		private bool receivingRequest = false;

		private bool upgradeAccepted = false;
		
		private bool binaryMode = false;
		
		/// <summary>
		/// Parser state: 0 is the header, 1 the mask bit and short length, 2-3 a 16-bit length,
		/// 4-11 a 64-bit length, 12-15 the masking key, and 16 the payload.
		/// </summary>
		private byte state = 0;
		private const int MAX_FRAME_LENGTH = 16 * 1024 * 1024;
		private long frameDataLength = 0;
		private byte[] frameData;
		private int frameDataIndex;
		
		private byte[] key= new byte[4];
		
		private bool fin = false;
		private byte frameType;
		
		private bool mask = false;

		/// <summary>
		/// Opcode of the first frame of the current message, kept so continuation frames (opcode 0)
		/// are reported with it.
		/// </summary>
		private byte messageType = 0;
		
		private byte[] message;
		
		private bool closing = false;
		
		/// <summary>
		/// Fixed value that the WebSocket handshake appends to the key before hashing.
		/// </summary>
		private string guid= "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

		private WebsocketMode mode;
		
		private bool isClient = false;
		
		private WebsocketConfig config;

		
		public WebsocketConnection(Connection connection, WebsocketMode mode, bool isClient, WebsocketConfig config = null)
		{
			// The TextConnection splits incoming bytes into CRLF-terminated lines for the
			// handshake.
			this.textConnection = new TextConnection(connection, Encoding.UTF8, "\r\n", 10000);
			this.mode = mode;
			this.isClient = isClient;

			if (config == null) this.config = new WebsocketConfig();
									  else this.config = config;
			
			this.message = new byte[0];
			
			this.connection = connection;
			this.textConnection.OnTextReceived += this.TextConnection_OnTextReceived;

			// A client sends its request at once; a server waits for the GET line.
			if (isClient) SendUpgradeRequest(this.config);
		}

		//OnBinaryMessage
		//OnTextMessage
		//OnBinaryFrame
		//OnTextFrame
		//OnWebsocketConnectionEstablished
		//OnWebsocketConnectionClosed
		//OnError
		//Connected
		//Close
		
		public delegate void BinaryMessageHandler(WebsocketConnection websocket, byte[] message);

		public delegate void TextMessageHandler(WebsocketConnection websocket, string message);

		public delegate void BinaryFrameHandler(WebsocketConnection websocket, byte type, bool fin, bool continuation, bool mask, byte[] data);

		public delegate void TextFrameHandler(WebsocketConnection websocket, byte type, bool fin, bool continuation, bool mask, string text);
		
		public event BinaryMessageHandler OnBinaryMessage;

		public event TextMessageHandler OnTextMessage;

		public event BinaryFrameHandler OnBinaryFrame;

		public event TextFrameHandler OnTextFrame;		
		
		public delegate void ErrorHandler(WebsocketConnection websocket, string error);
		
		public event ErrorHandler OnError;
		
		public delegate void WebsocketConnectionEstablishedHandler(WebsocketConnection websocket);

		public event WebsocketConnectionEstablishedHandler OnWebsocketConnectionEstablished;
		
		public delegate void WebsocketConnectionClosedHandler(WebsocketConnection websocket);

		public event WebsocketConnectionClosedHandler OnWebsocketConnectionClosed;

		public bool Connected
		{
			// textConnection is set to null only by SwitchToBinary, so this is true only after a
			// completed handshake while the socket is connected.
			get{ return this.connection != null && this.connection.Connected && this.textConnection == null; }
		}

		
		
		public void Close()
		{
			// A close frame is sent only after the handshake has finished; the socket is closed
			// either way.
			if (this.Connected) 
				SendCloseFrame(0);
			this.connection.Close();
		}		
		
		private void TextConnection_OnTextReceived(TextConnection textConnection, string text)
		{
			if (isClient)
				OnStringReceived_client(text);
			else
				OnStringReceived_server(text);
		}
		
		//If we act as a client, we request an upgrade to websocket connection
		private void SendUpgradeRequest(WebsocketConfig wsConfig)
		{
			// Header lines are written without flushing, and the final blank line ends the request
			// and flushes it all.
			SendString("GET " + wsConfig.path + " HTTP/" + wsConfig.httpVersion, false );
			SendString("Host: " + wsConfig.host, false);
			SendString("Upgrade: websocket", false);
			SendString("Connection: Upgrade", false);
			SendString("Sec-WebSocket-Key: " + wsConfig.websocketKey, false);
			SendString("Origin: " + wsConfig.origin, false);			
			SendString("Sec-WebSocket-Protocol: " + wsConfig.protocol, false);			
			SendString("Sec-WebSocket-Version: " + wsConfig.websocketVersion, false);			
			SendString("", true);	
		}

		private void SendString(string text, bool flush)
		{
			this.textConnection.SendText(text, flush);
		}
		
		internal void OnStringReceived_client(string str)
		{
			// The server's accept value must equal Base64(SHA-1(key + guid)) for the key this
			// client sent.
			if (str.StartsWith("Sec-WebSocket-Accept: ", StringComparison.OrdinalIgnoreCase))
				upgradeAccepted = str.Split(new char[]{' '})[1] == Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(this.config.websocketKey + this.guid)));
			// The empty line ends the reply headers, so by then the accept header has either been
			// seen or never will be.
			if (str.Length == 0)
			{
				if (upgradeAccepted)
					SwitchToBinary();
				else
				{
					if (this.OnError!=null)
						OnError(this,"Upgrade refused: no valid Sec-WebSocket-Accept in the reply");
					this.connection.Close();
				}
			}
		}

		//Once we sent the upgrade request,
		//and the server declares that it is a websockets server
		//then we also declare we are a websockets connection
		//and switch to filter only websockets frames from now on.
		private void SwitchToBinary()
		{
			 binaryMode = true;
			 state = 0;
			 // Unhooking the text handler and dropping the TextConnection makes later bytes reach
			 // only the frame parser.
			 this.textConnection.OnTextReceived -= this.TextConnection_OnTextReceived;
			 this.textConnection = null;
 			 this.connection.OnDataReceived += this.Connection_OnDataReceived;
			 this.connection.OnConnectionClosed += this.Connection_OnConnectionClosed;
			 
			 if (this.OnWebsocketConnectionEstablished != null)
			 {
			 	this.OnWebsocketConnectionEstablished(this);
			 }
		}
		
		private void Connection_OnConnectionClosed(Connection connection)
		{
			connection.OnConnectionClosed -= this.Connection_OnConnectionClosed;
			
			 if (this.OnWebsocketConnectionClosed != null)
			 {
			 	this.OnWebsocketConnectionClosed(this);
			 }
		}		
		
		private void Connection_OnDataReceived(Connection connection, byte[] data)
		{
			this.BinaryDataReceived(data);
		}

		internal void OnStringReceived_server(string str)
		{
			if (this.receivingRequest==false)
			{
				// Lines before a GET are ignored; after it, header lines are collected until the
				// blank line.
				if (str.StartsWith("GET"))
					this.receivingRequest = true;
			}else{
				if (str.Length == 0)
				{		
					if (secWebSocketKey.Length>0)
					{
						
						// The accept value is Base64 of the SHA-1 of key + guid, which shows the
						// client that this server read its key.
						string strConcatenated = this.secWebSocketKey + this.guid;

						byte[] bytes = System.Text.Encoding.UTF8.GetBytes(strConcatenated);
						
						SHA1 shaProvider = SHA1.Create();
						byte[] bytesSha1 = shaProvider.ComputeHash(bytes);
						
						strConcatenated = Convert.ToBase64String(bytesSha1);
						
						SendString("HTTP/1.1 101 Switching Protocols", false);
						SendString("Connection: Upgrade", false);
						SendString("Upgrade: websocket", false);
						SendString("Sec-WebSocket-Accept: " + strConcatenated, false);
						if (secWebSocketProtocol.Length > 0)
						{
							SendString("Sec-WebSocket-Protocol: " + secWebSocketProtocol, false);
						}
						SendString("", true);
						
						SwitchToBinary();
					}else{
						if (this.OnError!=null)
							OnError(this,"Upgrade attempt with no Sec-Websocket-Key defined");
					}
				}else{
	
					// Splitting on spaces keeps the second token as the header value.
					if (str.StartsWith("Sec-WebSocket-Key: "))
					{
						secWebSocketKey = str.Split(new char[]{' '})[1];
					}else if (str.StartsWith("Sec-WebSocket-Protocol: "))
					{
						secWebSocketProtocol = str.Split(new char[]{' '})[1];
					}
				}
			}
		}
		
		private void BinaryDataReceived(byte[] data)
		{
			int i=0;
			if (this.binaryMode)
			{					
				while (i<data.Length)
				{
					byte dataByte = data[i];
					switch (this.state)
					{
						//Read frame header
						case 0:
							// The high bit is FIN, and the low four bits are the opcode.
							this.fin = (dataByte & 128) > 0;
							//This will also contain the type of websocket frame:
							// 0: continuation frame. (message starting with a previous frame that was of type 1 or 2)
							// 1: text frame
							// 2: binary frame
							this.frameType = (byte)(dataByte & 15);
							if ((this.frameType == 1) || (this.frameType == 2))
							{
								//Clients receive type 0 for continuation frames
								// message frames apply to the first received websocket frame.
								this.messageType = this.frameType; 
							}
							this.state = 1;
							break;
						//Read mask and data length low
						case 1:
							//The first bit indicates wether the data is masked, and then the data follows
							byte b1 = dataByte;
							// The high bit of the second byte flags a masked payload; the low
							// seven bits are a length or one of the 126/127 markers.
							if (b1 > 127)
							{
								b1 -= 128;
								mask = true;
							}else
								mask = false;
							
							if (b1 < 126)
							{
								frameDataLength = b1;
								if (mask)	//If we have the masking key, read it
									this.state = 12;
								else  //else, data starts reading the received data
								{
									this.state = 16;
									this.frameDataIndex = 0;
									this.frameData = new byte[frameDataLength];
								}
				  	  	  	  }else if (b1 == 126)
				  	  	  	  {
				  	  	  	  	//if it is 126, next 2 bytes fill the message size
				  	  	  	  	this.state = 2;
				  	  	  	  }else if (b1 == 127)
				  	  	  	  {
				  	  	  	  	//if it is 127, next 8 bytes fill the message size
				  	  	  	  	this.state = 4;
				  	  	  	  }
				  	  	  	  break;
				  	  	  	  //  2 bytes for data length
				  	    case 2:
							// Assigning instead of shifting here discards the previous frame's
							// length.
							frameDataLength = dataByte;
							this.state = 3;				  	  	  	  	
				  	  	  	break;
				  	  case 3:
				  	  	  	frameDataLength = (frameDataLength << 8) + dataByte;
	  						if (mask)	//If we have the masking key, read it
								this.state = 12;
							else  //else, data starts reading the received data
							{
								this.state = 16;
								this.frameDataIndex = 0;
								this.frameData = new byte[frameDataLength];
							}
				  	  	  	break;
				  	  	  	// 8 bytes for data length
				  	  case 4:  	
				  	  case 5:
				  	  case 6:
				  	  case 7:
				  	  case 8:
				  	  case 9:
				  	  case 10:
				  	  	    // Eight shifts of eight bits push any earlier frame's length out of
				  	  	    // the long, so states 4-11 need no reset.
				  	  	    frameDataLength = (frameDataLength << 8) + dataByte;
							this.state+=1;	
				  	  	  	break;
				  	  case 11:
				  	        frameDataLength = (frameDataLength << 8) + dataByte;
				  	        // A set top bit makes the long negative, so the negative check also
				  	        // covers lengths of 2^63 and above.
				  	        if (frameDataLength < 0 || frameDataLength > MAX_FRAME_LENGTH)	//a length we won't hold: fail the connection (1009: too big)
				  	        {
				  	        	if (this.OnError!=null)
				  	        		OnError(this,"Frame of " + (ulong)frameDataLength + " bytes is over the limit");
				  	        	this.binaryMode = false;
				  	        	SendCloseFrame(1009);
				  	        	this.connection.Close();
				  	        	return;
				  	        }
				  	  		if (mask)	//If we have the masking key, read it
								this.state = 12;
							else  //else, data starts reading the received data
							{
								this.state = 16;
								this.frameDataIndex = 0;
								this.frameData = new byte[frameDataLength];
							}	
				  	  	  	break;
				  	   //read data mask (4 bytes)
				  	  case 12:
				  	  case 13:
				  	  case 14:
				  	  	  // state-12 maps states 12-14 to key indexes 0-2.
				  	  	  key[this.state-12] = dataByte;
				  	  	  this.state+=1;
				  	  	  break;
				  	  case 15:
				  	        key[3] = dataByte;
				  	        
				  	        // An empty masked frame has no payload byte to drive state 16, so it
				  	        // is processed as soon as the key is read.
				  	        if (frameDataLength==0)
				  	        {
								this.frameData = new byte[0];
								ProcessFrame();
								this.state = 0;	
				  	        }else{
								this.state = 16;
								this.frameDataIndex = 0;
								this.frameData = new byte[frameDataLength];
							}
				  	  	  	break;
				  	  case 16:
				  	  		// Copies as much payload as this chunk holds, and i is advanced by
				  	  		// length-1 because the loop's i++ adds the last step. For a 10-byte
				  	  		// frame arriving as 4 + 6 bytes, the first chunk copies 4 and the
				  	  		// second finishes with 6.
				  	  		int length = (int)Math.Min(data.Length - i, frameDataLength - frameDataIndex);
				  	  		Buffer.BlockCopy(data, i, frameData, frameDataIndex, length);
				  	  		frameDataIndex +=length;
				  	  		i+=(length-1);
				  	  		
				  	  		if (frameDataIndex >= frameDataLength)
				  	  		{
				  	  			state = 0;
				  	  			
				  	  			// Unmasking must happen before ProcessFrame so listeners see plain
				  	  			// data.
				  	  			if (mask)
				  	  				DecodeMessage();
				  	  			
				  	  			ProcessFrame();
				  	  		}
				  	  		break;
				  	  }
				  	  i++;
				}				
			}	
		}
		
		private void DecodeMessage()
		{
			// Byte i is XORed with key[i % 4], the same operation that masked it.
			for (long i = 0; i < frameDataLength; i++)
                     frameData[i] = (byte) (frameData[i] ^ key[i % 4]); 		
		}
		
		private void ProcessMessage()
		{	
			// Each frame's payload is appended; ProcessFrame resets message when a
			// non-continuation frame starts a new message.
			int off = message.Length;
			Array.Resize<Byte>(ref message, off + frameData.Length);
            Buffer.BlockCopy(frameData, 0, message, off, frameData.Length);

			if (this.fin)
			{
                 //text-binary are "message frames" ( meta frames that represent a full message )
                 //on continuation frames we have to use the type of the first received websocket frame
                 //( we mantain it on messageType variable )

                 if (this.messageType == 1)
                 {
                 	if (this.OnTextMessage!=null)
                 	{
                 		String textMessage = System.Text.Encoding.UTF8.GetString(message);
						this.OnTextMessage(this,textMessage);
                 	}                 	
                 }else if (this.messageType == 2)
                 {
                 	if (this.OnBinaryMessage != null)
                 	{
                 		this.OnBinaryMessage(this,message);
          		 	}
                 }
			}
		}
		
		private void ProcessFrame()
		{
			switch (this.frameType)
			{
						case 0://Continuation
						case 1://Text
						case 2://Binary
							// The kind of frame comes from messageType, so a continuation of a
							// text message is delivered as text with continuation true.
							if (this.mode == WebsocketMode.FRAME || this.mode == WebsocketMode.BOTH)
							{
								if (this.messageType == 1)
		                 		{
		                 			if (this.OnTextFrame!=null)
		                 			{
		                 				string str = System.Text.Encoding.UTF8.GetString(frameData);
										this.OnTextFrame(this,messageType, fin, (this.frameType == 0), mask, str);
		                 			}		                 	
		                 		}else if (this.messageType == 2)
		                 		{
		                 			if (this.OnBinaryFrame!=null)
		                 			{
										this.OnBinaryFrame(this,messageType, fin, (this.frameType == 0), mask, frameData);
		                 			}		                 	
		                 		}
							}
							
							if (this.mode == WebsocketMode.MESSAGE || this.mode == WebsocketMode.BOTH)
							{
								// A first frame (opcode 1 or 2) discards any earlier partial
								// message before appending.
								if (this.frameType != 0)
								{
									message = new byte[0];
								}
								
								this.ProcessMessage();
							}
			            	break;
						case 8://Close
			            	// If this side already sent a close frame, the peer's close completes
			            	// the exchange; otherwise this side replies with 1000 and waits.
			            	if (this.closing)
			            	{
								this.connection.Close();           		
			            	}else{
			            		SendCloseFrame(1000);
			            	}
			            	break;
						case 9://Ping
								// The ping payload is echoed back in a pong, masked when acting as
								// client.
								byte[] data = frameData;
								SendFrame(10, true, false, this.isClient, data, 0, data.Length);
								break;
						case 10://Pong
			            	break;
			}			
		}

		public void SendCloseFrame(int reason)
		{
			this.closing=true;			
			// The status code goes out as two big-endian bytes, so 1000 becomes 0x03 0xE8;
			// Convert.ToUInt16 throws for values outside 0-65535.
			byte[] reasonBytes = BitConverter.GetBytes(Convert.ToUInt16(reason));
			if (BitConverter.IsLittleEndian) Array.Reverse(reasonBytes);
			SendFrame(8, true, false, this.isClient, reasonBytes, 0, 2);
		}
		
		public void SendPingFrame(String msg)
		{
			byte[] data = System.Text.Encoding.UTF8.GetBytes(msg);
			SendFrame(9, true, false, this.isClient, data, 0, data.Length);
		}
		
		public void SendBinaryFrame(bool fin, bool continuation, bool mask, byte[] data)
		{
			SendFrame(2, fin, continuation, mask, data, 0, data.Length);
		}
		
		public void SendTextFrame(bool fin, bool continuation, bool mask, string text)
		{
			byte[] data = System.Text.Encoding.UTF8.GetBytes(text);
			SendFrame(1, fin, continuation, mask, data, 0, data.Length);
		}
		
		private void SendFrame(byte opcode, bool fin, bool continuation, bool mask, byte[] data, int offset, int length)
		{
			// A continuation frame always carries opcode 0, whatever opcode was passed.
			if (continuation)
				opcode = 0;
			
			// Adding 128 sets the FIN bit in the first header byte.
			if (fin)
				opcode+=128;

			byte[] uint64bytes = BitConverter.GetBytes(Convert.ToUInt64(length));
			
			byte[] buffer;	

		  	// A length under 126 fits in the second byte, up to 65535 uses marker 126 and two
		  	// bytes, and anything larger uses 127 and eight bytes, high byte first. For length
		  	// 300, the header after the opcode is 126, 0x01, 0x2C.
		  	if (length < 126)
		  	{
		  		buffer = new byte[2];
		  		buffer[1] = uint64bytes[0];
		  	
		  	}else if (length < 65536)
		  	{	
		  		buffer = new byte[4];
		  		buffer[1] = 126;
		  		buffer[2] = uint64bytes[1];
		  		buffer[3] = uint64bytes[0];
		  	}else{
		  		buffer = new byte[10];
		  		buffer[1] = 127;
		  		buffer[2] = uint64bytes[7];
		  		buffer[3] = uint64bytes[6];
		  		buffer[4] = uint64bytes[5];
		  		buffer[5] = uint64bytes[4];
		  		buffer[6] = uint64bytes[3];
		  		buffer[7] = uint64bytes[2];
		  		buffer[8] = uint64bytes[1];
		  		buffer[9] = uint64bytes[0];
			}

		  	buffer[0] = opcode;
		  	// Adding 128 to the second byte sets the mask bit on top of the length or marker.
		  	if (mask) buffer[1] += 128;
		  	
			// The header, the optional key and the payload go out as separate Send calls in this
			// order.
			this.connection.Send(buffer, 0 , buffer.Length, true);

			if (mask)
			{
				// A fresh random key is made for each frame, and the payload is XORed into a copy
				// so the caller's array is left unchanged.
				byte[] keys = new byte[4];
				RandomNumberGenerator.Create().GetBytes(keys);
				this.connection.Send(keys, 0 , 4, true);
				byte[] masked = new byte[length];
				for (int i = 0; i < length; i++)
					masked[i] = (byte)(data[offset + i] ^ keys[i % 4]);
				data = masked;
				offset = 0;
			}
		  	this.connection.Send(data, offset , length, true);
		}
		
		//Sends a text message automatically splitting it into frames of at most frameSize bytes
		public void SendTextMessage(string text, int frameSize)
		{
			byte[] data = System.Text.Encoding.UTF8.GetBytes(text);
			SendMultiFrame(1, data, 0, data.Length, frameSize);
		}

		//Sends a binary message automatically splitting it into frames of at most frameSize bytes
		public void SendBinaryMessage(byte[] message, int offset, int size, int frameSize)
		{
			SendMultiFrame(2, message, offset, size, frameSize);
		}
		
		private void SendMultiFrame(byte opcode, byte[] data, int offset, int size, int frameSize)
		{
			int end = offset + size;
			int position = offset;
			bool continued = false;
			
			while (position < end)
			{
				// Each pass sends at most frameSize bytes, and FIN is set only when the remainder
				// fits. With size 10 and frameSize 4, frames of 4, 4 and 2 bytes go out, the first
				// with the real opcode and the others as continuations.
				int fragmentSize = frameSize;
				int remaining = end-position;
				
				if (remaining<frameSize)
					fragmentSize=remaining;
				
				SendFrame(opcode, (remaining<=frameSize), continued, this.isClient, data, position, fragmentSize);
				continued = true;
				position+=frameSize;
			}
		}
		
	
	}
}
