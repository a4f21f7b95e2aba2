using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Ixnedex.IO.Ntcan
{

	/// <summary>CAN message structure.</summary>
	/// <remarks>The size of the structure must be 16 bytes.</remarks>
	[StructLayout(LayoutKind.Explicit)]
	public struct CanMessage
	{
		#region Type

		internal const byte  NTCAN_RTR            = 0x10;	// 0=normal message, 1=remote transmission request
		/// <summary>
		/// NTCAN_NO_DATA and NTCAN_INTERACTION share bit 5 of len; InteractionMessage reads this
		/// bit.
		/// </summary>
		internal const byte  NTCAN_NO_DATA        = 0x20;	// 0=data frame, 1=no data frame
		internal const byte  NTCAN_INTERACTION    = 0x20;		// 0=normal message, 1=update for I/O Interaction Layer
		internal const int   NTCAN_EXTENDED       = 0x20000000;	// 0=standard frame, 1=extended frame
		internal const int   NTCAN_EVENT          = 0x40000000;	// 1=this is a status message
		internal const int   NTCAN_STD_MASK       = 0x000007FF;	// mask all unused bits in a standard frame
		internal const int   NTCAN_EXT_MASK       = 0x1FFFFFFF;	// mask all unused bits in a extended frame
		internal const int   NTCAN_EVT_MASK       = 0x000000FF;	// mask all unused bits in an event frame

		#endregion

		#region Field

		/// <summary>
		/// Bit 29 marks an extended frame and bit 30 an event. The identifier sits in the bits
		/// below, and the Identifier getter picks its width from these flags.
		/// </summary>
		[FieldOffset(0x00)] private int  id;			// NTCAN message identifier
		[FieldOffset(0x04)] private byte len;			// bit 0...3: message data length, bit 4: NTCAN_RTR, bit 5: NTCAN_NO_DATA
		[FieldOffset(0x05)] private byte msg_lost;		// number of unread messages
		[FieldOffset(0x06)] private ushort reserved;	// reserved space
		/// <summary>
		/// Data starts at offset 8 right after the header, so the record totals the 16 bytes the
		/// driver layout expects.
		/// </summary>
		[FieldOffset(0x08)] private CanData data;		// message data

		#endregion

		#region Operator

		/// <summary>Equal operator to compare two CAN messages.</summary>
		/// <param name="msg1">First message.</param>
		/// <param name="msg2">Second message.</param>
		/// <returns>True, if the both messages are equal; otherwise false.</returns>
		/// <remarks>
		/// The messages are considered as equal, if the identifier, the message type, the data length
		/// and the data is equal. RTR and additional bit combinations are ignored.<br/>
		/// Note: Different messsages are not equal. Instead of using "if (msg1 != msg2) then ..." better use
		/// "if (!(msg1 == msg2)). Other direction make use of the inlining.
		/// </remarks>
		public static bool operator==(CanMessage msg1, CanMessage msg2)
		{
			if ((object)msg1 == (object)msg2) return true;
			if ((object)msg1 == null || (object)msg2 == null) return false;
			// Mask 0x1F keeps the length nibble and the RTR bit, so messages that differ only in
			// RTR compare unequal. NO_DATA and the higher bits take no part.
			if (msg1.id != msg2.id || (msg1.len & 0x1F) != (msg2.len & 0x1F)) return false;
			// The length nibble can hold 9..15 because the DataLength setter only masks, so the
			// compare is capped at the eight data bytes.
			for (int i=0; i < Math.Min((byte)(msg1.len & 0x0F), (byte)8); i++)
				if (msg1[i] != msg2[i]) return false;
			return true;
		}

		/// \copydoc Ixnedex.IO.Ntcan.CanMessage.operator==(Ixnedex.IO.Ntcan.CanMessage,Ixnedex.IO.Ntcan.CanMessage)
		public static bool operator!=(CanMessage msg1, CanMessage msg2)
		{
			return !(msg1 == msg2);
		}

		/// <summary>Conversion operator to convert a CanMessage object to an short[] object.</summary>
		/// <param name="message">CAN message.</param>
		/// <returns>The data converted to an short[] object.</returns>
		/// <remarks>
		/// This operator provides a convenient way to access the message data as an integer array, e.g. <br/>
		/// short[] result = CanMessage;<br/>
		/// result[0] = 12;<br/>
		/// for (int i=0; i&lt;result.Length; i++) Console.WriteLine("data{0}: {1}", i, result[i]);<br/>
		/// The lenght of the returned short array is automatically set to NTCAN_MSG_SIZE/sizeof(short).
		/// The supplied message length (DataLength) in CanMessage is ignored.
		/// Changing the array elements changes the message accordingly.
		/// </remarks>
		[System.CLSCompliant(false)]
		public static implicit operator short[](CanMessage message)
		{
			return (short[])(message.data);
		}

		/// <summary>Conversion operator to convert a CanMessage object to an int[] object.</summary>
		/// <param name="message">CAN message.</param>
		/// <returns>The data converted to an int[] object.</returns>
		/// <remarks>
		/// This operator provides a convenient way to access the message data as an integer array, e.g. <br/>
		/// int[] result = CanMessage;<br/>
		/// result[0] = 12;<br/>
		/// for (int i=0; i&lt;result.Length; i++) Console.WriteLine("data{0}: {1}", i, result[i]);<br/>
		/// The lenght of the returned integer array is automatically set to NTCAN_MSG_SIZE/sizeof(int).
		/// The supplied message length (DataLength) in CanMessage is ignored.
		/// Changing the array elements changes the message accordingly.
		/// </remarks>
		[System.CLSCompliant(false)]
		public static implicit operator int[](CanMessage message)
		{
			return (int[])(message.data);
		}

		/// <summary>Conversion operator to convert a CanMessage object to a long object.</summary>
		/// <param name="message">CAN message.</param>
		/// <returns>The data converted to an long object.</returns>
		/// <remarks>
		/// This operator provides a convenient way to access the message data as long e.g. <br/>
		/// long result = CanMessage;<br/>
		/// result = <i>any data value</i>;<br/>
		/// Console.WriteLine("data: {0}", result);<br/>
		/// The supplied message length (DataLength) in CanMessage is ignored.
		/// Changing the value changes the message accordingly.
		/// </remarks>
		[System.CLSCompliant(false)]
		public static implicit operator long(CanMessage message)
		{
			return (long)(message.data.l0);
		}

		#endregion

		#region Element Access

		/// <summary>Access to every data byte (first to eighth byte).</summary>
		/// <param name="index">Data index (0 ... 7).</param>
		/// <value>Value of the byte at the index position.</value>
		/// <remarks>
		/// A new standard message can be initializeof by setting first the
		/// frame type (a standard value -> CAN message type <c>Data</c> or CAN FD
		/// message type <c>FdData</c>), then setting the new identifier,
		/// len and msg_lost<br/>
		/// Note: Do not set the bits which are out of the mask size.
		/// </remarks>
		[System.Runtime.CompilerServices.IndexerName("Data")]
		public byte this[int index]
		{
			get { return data[index]; }
			set { data[index] = value; }
		}

		#endregion

		#region Properties

		/// <summary>Gets or sets the message identifier.</summary>
		/// <value>The identifier of the message.</value>
		public int Identifier
		{
			get
			{
				// Bits 29 (extended) and 30 (event) pick the mask. Both clear gives 11 bits,
				// extended gives 29 bits even if event is also set, and event alone gives 8 bits.
				// For example, id 0x20000123 reads 0x123.
				if ((id & 0x60000000) == 0) return id & CanMessage.NTCAN_STD_MASK;
				else if ((id & CanMessage.NTCAN_EXTENDED) != 0) return id & CanMessage.NTCAN_EXT_MASK;
				else return id & CanMessage.NTCAN_EVT_MASK;
			}
			// The flag bits are kept and the value is always stored with 29 bits, whatever the
			// type. The getter then masks by type, so 0x1234 on a standard frame reads back 0x234.
			// Bits 29..31 of the value are dropped, so this setter cannot change the type.
			set { id = (id & 0x60000000) | (value & CanMessage.NTCAN_EXT_MASK); }
		}

		/// <summary>Gets or sets the message type.</summary>
		/// <value>The CAN message type of the message.</value>
		public CanMessageType Type
		{
			get
			{
				// Event is tested first, so a message with both flag bits set reads as Status.
				if ((id & CanMessage.NTCAN_EVENT) != 0) return CanMessageType.Status;
				else if ((id & CanMessage.NTCAN_EXTENDED) != 0) return CanMessageType.ExtendedData;
				else return CanMessageType.Data;
			}
			set
			{
				// Each case leaves at most one of bits 29 and 30 set. The identifier bits below
				// are untouched, so Init may set Identifier before Type.
				switch (value)
				{
					case CanMessageType.Data:
						id &= unchecked((int)~0x60000000);
						break;

					case CanMessageType.ExtendedData:
						id &= ~CanMessage.NTCAN_EVENT;
						id |= CanMessage.NTCAN_EXTENDED;
						break;

					case CanMessageType.Status:
						id &= ~CanMessage.NTCAN_EXTENDED;
						id |= CanMessage.NTCAN_EVENT;
						break;

					default:
						throw new ArgumentOutOfRangeException("value");
				}
			}
		}

		/// <summary>Gets or sets the message data length.</summary>
		/// <value>The data length of the message.</value>
		/// <remarks>Valid values: 0 ... 8.</remarks>
		public byte DataLength
		{
			get { return (byte)(len & 0x0F); }
			// Only the low nibble is replaced, so RTR and NO_DATA survive. Values wrap: 9..15 are
			// stored as given, and 17 stores 1.
			set { len = (byte)((len & 0xF0) | (value & 0x0F)); }
		}

		/// <summary>Gets or sets the remote transmission indicator.</summary>
		/// <value>
		/// False: Normal message, the data fields are transmitted.<br/>
		/// True: RTR message, the remote host should send a new message.
		/// </value>
		public bool RemoteTransmissionRequest
		{
			get { return (len & CanMessage.NTCAN_RTR) != 0; }
			set
			{
				if (value)
					len |= CanMessage.NTCAN_RTR;
				else
					len &= unchecked((byte)~(CanMessage.NTCAN_RTR));
			}
		}

		/// <summary>Gets the data frame indicator.</summary>
		/// <value>
		/// In every CAN data frame shorter than eight bytes the rest is filled with 0xCC. This indicator
		/// comes from the Interaction Layer where all frames are padded to eight bytes.
		/// </value>
		public bool InteractionMessage
		{
			get { return (len & CanMessage.NTCAN_NO_DATA) != 0; }
		}

		/// <summary>Gets the number of lost messages after this message.</summary>
		public short MessagesLost
		{
			// msg_lost is a byte widened to short, so values run 0..255.
			get { return msg_lost; }
			// COMMENT: The setter is purposely missing.
		}

		#endregion

		#region Methods

		/// <summary>Compares the message with another message or object.</summary>
		/// <param name="obj">Another message or object.</param>
		/// <returns>True, if the object has same the same value; otherwise false.</returns>
		/// <exception cref="System.ArgumentException">
		/// obj is not an object of type Ixnedex.IO.Ntcan.CanMessage.
		/// </exception>
		/// <remarks>For the definition of equal see the equal operator in this class.</remarks>
		public override bool Equals(object obj)
		{
			// Any other type, null included, throws instead of returning false.
			if (obj is CanMessage) return (this == (CanMessage)obj);
			throw new ArgumentException("object is not a CanMessage");
		}

		/// <summary>Computes the hash code of the message.</summary>
		/// <returns>The hash code of the message.</returns>
		public override int GetHashCode()
		{
			// Equal messages always have the same id, so hashing on id alone agrees with ==.
			return id;
		}

		/// <summary>Clears the message (sets the message to an empty normal message).</summary>
		public void Clear()
		{
			// Zero id and len give a standard Data frame with length 0 and no RTR or NO_DATA flag.
			id = 0;
			len = 0;
			msg_lost = 0;
			reserved = 0;
			data.l0 = 0;
		}

		/// <summary>Initializes the message.</summary>
		/// <param name="msgId">Message identifier</param>
		/// <param name="msgType">CAN message type</param>
		/// <param name="msgLength">Number of valid data bytes that have to be sent: 0 ... 8</param>
		/// <param name="remoteTransmissionRequest">Remote transmission request: false, ture</param>
		/// <exception cref="ArgumentOutOfRangeException">
		/// (msgLength &gt; 8)
		/// </exception>
		/// <remarks>The valid width of the message identifier depends on the message type.</remarks>
		public void Init(int msgId, CanMessageType msgType, byte msgLength, bool remoteTransmissionRequest)
		{
			// Identifier goes first. Its setter keeps bits 29 and 30, and Type then sets them, so
			// the identifier bits survive.
			Identifier = msgId;
			Type = msgType;
			// RTR is set before DataLength; both only touch their own bits of len.
			RemoteTransmissionRequest = remoteTransmissionRequest;
			DataLength = msgLength;
		}

		/// <summary>Initializes the message.</summary>
		/// <param name="msgId">Message identifier</param>
		/// <param name="msgType">CAN message type</param>
		/// <param name="msgData">Message data that have to be sent</param>
		/// <exception cref="ArgumentOutOfRangeException">
		/// msgData.Length &gt; 8
		/// </exception>
		/// <remarks>
		/// The valid width of the message identifier depends on the message type.<br/>
		/// RTR is cleared.
		/// <para>Example:<br/>
		/// int id = 9;<br/>
		/// int value = 50;<br/>
		/// long data = 60;<br/>
		/// string text = "Hello";<br/>
		/// message.Init(id, CanMessageType.Data,
		///   value,
		///   data,
		///   text);</para>
		/// </remarks>
		[CLSCompliant(false)]
		public void Init(int msgId, CanMessageType msgType, params object[] msgData)
		{
			Identifier = msgId;
			Type = msgType;
			RemoteTransmissionRequest = false;
			// data.Init fills the bytes and returns their count, which becomes DataLength.
			DataLength = data.Init(msgData);
		}

		/// <summary>Initializes the message.</summary>
		/// <param name="msgId">Message identifier</param>
		/// <param name="msgType">CAN message type</param>
		/// <param name="msgData">Message data that have to be sent</param>
		/// <exception cref="ArgumentOutOfRangeException">
		/// msgData.Length &gt; 8
		/// </exception>
		/// <remarks>
		/// The valid width of the message identifier depends on the message type.<br/>
		/// RTR is cleared.
		/// </remarks>
		public void Init(int msgId, CanMessageType msgType, Array msgData)
		{
			Identifier = msgId;
			Type = msgType;
			RemoteTransmissionRequest = false;
			DataLength = data.Init(msgData);
		}

		/// <summary>Gets the text representation of the message.</summary>
		/// <returns>Text representation of the message.</returns>
		public override string ToString()
		{
			StringBuilder text = new StringBuilder(80);

			// A leading '!' flags a non-zero lost-message count; otherwise a space keeps the
			// columns aligned.
			text.Append(((MessagesLost != 0) ? '!' : ' '));
			if (RemoteTransmissionRequest)
			{
				// Any type other than Data, including Status and extended frames, prints 'E'.
				text.AppendFormat("{2}R ID=0x{0:X8} len={1} ", Identifier, DataLength, (Type == CanMessageType.Data) ? 'S' : 'E');
			}
			else
			{
				text.AppendFormat("{2}D ID=0x{0:X8} len={1} ", Identifier, DataLength, (Type == CanMessageType.Data) ? 'S' : 'E');
				if (DataLength > 0)
				{
					// DataLength can read 9..15 here because its setter only masks to four bits.
					// The slice is capped at 23 characters, which is three per byte for eight
					// bytes less the final separator. For example, 3 bytes take 8 characters.
					text.Append(data.ToString(), 0, (DataLength > 8) ? 23 : DataLength * 3 - 1);
				}
			}
			return text.ToString();
		}

		#endregion

	}  // CanMessage



	/// <summary>CAN message structure with time stamp.</summary>
	/// <remarks>The size of the structure must be 24 bytes.</remarks>
	[StructLayout(LayoutKind.Explicit)]
	public struct CanMessageTs
	{
		#region Type
		internal const byte  NTCAN_RTR            = 0x10;	// 0=normal message, 1=remote transmission request
		/// <summary>
		/// Shares bit 5 with NTCAN_INTERACTION.
		/// </summary>
		internal const byte  NTCAN_NO_DATA        = 0x20;	// 0=data frame, 1=no data frame
		internal const byte  NTCAN_INTERACTION    = 0x20;		// 0=normal message, 1=update for I/O Interaction Layer
		internal const int   NTCAN_EXTENDED       = 0x20000000;	// 0=standard frame, 1=extended frame
		internal const int   NTCAN_EVENT          = 0x40000000;	// 1=this is a status message
		internal const int   NTCAN_STD_MASK       = 0x000007FF;	// mask all unused bits in a standard frame
		internal const int   NTCAN_EXT_MASK       = 0x1FFFFFFF;	// mask all unused bits in a extended frame
		internal const int   NTCAN_EVT_MASK       = 0x000000FF;	// mask all unused bits in an event frame

		#endregion

		#region Field

		[FieldOffset(0x00)] private int  id;			// NTCAN message identifier		
		[FieldOffset(0x04)] private byte len;			// bit 0...3: message data length, bit 4: NTCAN_RTR, bit 5: NTCAN_NO_DATA
		[FieldOffset(0x05)] private byte msg_lost;		// number of unread messages	
		[FieldOffset(0x06)] private ushort reserved;	// reserved space		
		[FieldOffset(0x08)] private CanData data;		// message data				
		/// <summary>
		/// The timestamp follows the 16-byte classic layout at 0x10, making the record 24 bytes.
		/// </summary>
		[FieldOffset(0x10)] private ulong timestamp;	// timestamp	
		
		#endregion

		#region Operator

		/// <summary>Equal operator to compare two CAN messages.</summary>
		/// <param name="msg1">First message.</param>
		/// <param name="msg2">Second message.</param>
		/// <returns>True, if the both messages are equal; otherwise false.</returns>
		/// <remarks>
		/// The messages are considered as equal, if the identifier, the message type, the data length
		/// and the data is equal. RTR and additional bit combinations are ignored.<br/>
		/// Note: Different messsages are not equal. Instead of using "if (msg1 != msg2) then ..." better use
		/// "if (!(msg1 == msg2)). Other direction make use of the inlining.
		/// </remarks>
		public static bool operator==(CanMessageTs msg1, CanMessageTs msg2)
		{
			if ((object)msg1 == (object)msg2) return true;
			if ((object)msg1 == null || (object)msg2 == null) return false;
			// Mask 0x1F keeps the length nibble and the RTR bit. The timestamp is not compared, so
			// the same frame received at two times is equal.
			if (msg1.id != msg2.id || (msg1.len & 0x1F) != (msg2.len & 0x1F)) return false;
			// The compare is capped at eight bytes because the nibble can hold up to 15.
			for (int i=0; i < Math.Min((byte)(msg1.len & 0x0F), (byte)8); i++)
				if (msg1[i] != msg2[i]) return false;
			return true;
		}

		/// \copydoc Ixnedex.IO.Ntcan.CanMessageTs.operator==(Ixnedex.IO.Ntcan.CanMessageTs,Ixnedex.IO.Ntcan.CanMessageTs)
		public static bool operator!=(CanMessageTs msg1, CanMessageTs msg2)
		{
			return !(msg1 == msg2);
		}

		/// <summary>Conversion operator to convert a CanMessageTs object to an short[] object.</summary>
		/// <param name="message">CAN message.</param>
		/// <returns>The data converted to an short[] object.</returns>
		/// <remarks>
		/// This operator provides a convenient way to access the message data as an integer array, e.g. <br/>
		/// short[] result = CanMessageTs;<br/>
		/// result[0] = 12;<br/>
		/// for (int i=0; i&lt;result.Length; i++) Console.WriteLine("data{0}: {1}", i, result[i]);<br/>
		/// The lenght of the returned short array is automatically set to NTCAN_MSG_SIZE/sizeof(short).
		/// The supplied message length (DataLength) in CanMessageTs is ignored.
		/// Changing the array elements changes the message accordingly.
		/// </remarks>
		[System.CLSCompliant(false)]
		public static implicit operator short[](CanMessageTs message)
		{
			return (short[])(message.data);
		}

		/// <summary>Conversion operator to convert a CanMessageTs object to an int[] object.</summary>
		/// <param name="message">CAN message.</param>
		/// <returns>The data converted to an int[] object.</returns>
		/// <remarks>
		/// This operator provides a convenient way to access the message data as an integer array, e.g. <br/>
		/// int[] result = CanMessageTs;<br/>
		/// result[0] = 12;<br/>
		/// for (int i=0; i&lt;result.Length; i++) Console.WriteLine("data{0}: {1}", i, result[i]);<br/>
		/// The lenght of the returned integer array is automatically set to NTCAN_MSG_SIZE/sizeof(int).
		/// The supplied message length (DataLength) in CanMessageTs is ignored.
		/// Changing the array elements changes the message accordingly.
		/// </remarks>
		[System.CLSCompliant(false)]
		public static implicit operator int[](CanMessageTs message)
		{
			return (int[])(message.data);
		}

		/// <summary>Conversion operator to convert a CanMessageTs object to a long object.</summary>
		/// <param name="message">CAN message.</param>
		/// <returns>The data converted to an long object.</returns>
		/// <remarks>
		/// This operator provides a convenient way to access the message data as long e.g. <br/>
		/// long result = CanMessageTs;<br/>
		/// result = <i>any data value</i>;<br/>
		/// Console.WriteLine("data: {0}", result);<br/>
		/// The supplied message length (DataLength) in CanMessageTs is ignored.
		/// Changing the value changes the message accordingly.
		/// </remarks>
		[System.CLSCompliant(false)]
		public static implicit operator long(CanMessageTs message)
		{
			return (long)(message.data.l0);
		}
		#endregion

		#region Element Access

		/// <summary>Access to every data byte (first to eighth byte).</summary>
		/// <param name="index">Data index (0 ... 7).</param>
		/// <value>Value of the byte at the index position.</value>
		/// <remarks>
		/// A new standard message can be initializeof by setting first the
		/// frame type (a standard value -> CAN message type <c>Data</c> or CAN FD
		/// message type <c>FdData</c>), then setting the new identifier,
		/// len and msg_lost<br/>
		/// Note: Do not set the bits which are out of the mask size.
		/// </remarks>
		[System.Runtime.CompilerServices.IndexerName("Data")]
		public byte this[int index]
		{
			get { return data[index]; }
			set { data[index] = value; }
		}

		#endregion

		#region Properties

		/// <summary>Gets or sets the message identifier.</summary>
		/// <value>The identifier of the message.</value>
		public int Identifier
		{
			get
			{
				// Same mask choice as the classic message: 11 bits, 29 bits if extended, 8 bits
				// for event only.
				if ((id & 0x60000000) == 0) return id & CanMessageTs.NTCAN_STD_MASK;
				else if ((id & CanMessageTs.NTCAN_EXTENDED) != 0) return id & CanMessageTs.NTCAN_EXT_MASK;
				else return id & CanMessageTs.NTCAN_EVT_MASK;
			}
			// Stored with 29 bits regardless of type; a standard frame reads back only the low 11.
			set { id = (id & 0x60000000) | (value & CanMessageTs.NTCAN_EXT_MASK); }
		}

		/// <summary>Gets or sets the message type.</summary>
		/// <value>The CAN message type of the message.</value>
		public CanMessageType Type
		{
			get
			{
				// Event is tested first, so a message with both flag bits set reads as Status.
				if ((id & CanMessageTs.NTCAN_EVENT) != 0) return CanMessageType.Status;
				else if ((id & CanMessageTs.NTCAN_EXTENDED) != 0) return CanMessageType.ExtendedData;
				else return CanMessageType.Data;
			}
			set
			{
				// Each case leaves at most one of bits 29 and 30 set and keeps the identifier
				// bits.
				switch (value)
				{
					case CanMessageType.Data:
						id &= unchecked((int)~0x60000000);
						break;
							
					case CanMessageType.ExtendedData:
						id &= ~CanMessageTs.NTCAN_EVENT;
						id |= CanMessageTs.NTCAN_EXTENDED;
						break;

					case CanMessageType.Status:
						id &= ~CanMessageTs.NTCAN_EXTENDED;
						id |= CanMessageTs.NTCAN_EVENT;
						break;

					default:
						throw new ArgumentOutOfRangeException("value");
				}
			}
		}

		/// <summary>Gets or sets the message data length.</summary>
		/// <value>The data length of the message.</value>
		/// <remarks>Valid values: 0 ... 8.</remarks>
		public byte DataLength
		{
			get { return (byte)(len & 0x0F); }
			// Low nibble only, flags kept; 17 stores 1.
			set { len = (byte)((len & 0xF0) | (value & 0x0F)); }
		}

		/// <summary>Gets or sets the remote transmission indicator.</summary>
		/// <value>
		/// False: Normal message, the data fields are transmitted.<br/>
		/// True: RTR message, the remote host should send a new message.
		/// </value>
		public bool RemoteTransmissionRequest
		{
			get { return (len & CanMessageTs.NTCAN_RTR) != 0; }
			set
			{
				if (value)
					len |= CanMessageTs.NTCAN_RTR;
				else
					len &= unchecked((byte)~(CanMessageTs.NTCAN_RTR));
			}
		}

		/// <summary>Gets the data frame indicator.</summary>
		/// <value>
		/// In every CAN data frame shorter than eight bytes the rest is filled with 0xCC. This indicator
		/// comes from the Interaction Layer where all frames are padded to eight bytes.
		/// </value>
		public bool InteractionMessage
		{
			get { return (len & CanMessageTs.NTCAN_NO_DATA) != 0; }
		}

		/// <summary>Gets the number of lost messages after this message.</summary>
		public short MessagesLost
		{
			get { return msg_lost; }
			// COMMENT: The setter is purposely missing.
		}

		/// <summary>Timestamp.</summary>
		/// <value>Raw timestamp in 10 us units.</value>
		[System.CLSCompliant(false)]
		public long Timestamp
		{
			// The ulong is reinterpreted, so a round trip is bit-exact; raw values above
			// long.MaxValue read negative.
			get { return (long)timestamp; }
			set { timestamp = (ulong)value; }
		}
		#endregion

		#region Methods

		/// <summary>Compares the message with another message or object.</summary>
		/// <param name="obj">Another message or object.</param>
		/// <returns>True, if the object has same the same value; otherwise false.</returns>
		/// <exception cref="System.ArgumentException">
		/// obj is not an object of type Ixnedex.IO.Ntcan.CanMessageTs.
		/// </exception>
		/// <remarks>For the definition of equal see the equal operator in this class.</remarks>
		public override bool Equals(object obj)
		{
			if (obj is CanMessageTs) return (this == (CanMessageTs)obj);
			throw new ArgumentException("object is not a CanMessageTs");
		}

		/// <summary>Computes the hash code of the message.</summary>
		/// <returns>The hash code of the message.</returns>
		public override int GetHashCode()
		{
			// Equal messages share id, so the hash agrees with == while ignoring data and
			// timestamp.
			return id;
		}

		/// <summary>Clears the message (sets the message to an empty normal message).</summary>
		public void Clear()
		{
			id = 0;
			len = 0;
			msg_lost = 0;
			reserved = 0;
			data.l0 = 0;
			timestamp = 0;
		}

		/// <summary>Initializes the message.</summary>
		/// <param name="msgId">Message identifier</param>
		/// <param name="msgType">CAN message type</param>
		/// <param name="timestamp">Timestamp in the 10 us units</param>
		/// <param name="msgLength">Number of valid data bytes that have to be sent: 0 ... 8</param>
		/// <param name="remoteTransmissionRequest">Remote transmission request: false, ture</param>
		/// <exception cref="ArgumentOutOfRangeException">
		/// (msgLength &gt; 8)
		/// </exception>
		/// <remarks>The valid width of the message identifier depends on the message type.</remarks>
		[System.CLSCompliant(false)]
		public void Init(int msgId, CanMessageType msgType, long timestamp, byte msgLength, bool remoteTransmissionRequest)
		{
			Identifier = msgId;
			Type = msgType;
			// The timestamp is stored as given; Type and Identifier do not touch it.
			Timestamp = timestamp;
			RemoteTransmissionRequest = remoteTransmissionRequest;
			DataLength = msgLength;
		}

		/// <summary>Initializes the message.</summary>
		/// <param name="msgId">Message identifier</param>
		/// <param name="msgType">CAN message type</param>
		/// <param name="timestamp">Timestamp in the 10 us units</param>
		/// <param name="msgData">Message data that have to be sent</param>
		/// <exception cref="ArgumentOutOfRangeException">
		/// msgData.Length &gt; 8
		/// </exception>
		/// <remarks>
		/// The valid width of the message identifier depends on the message type.<br/>
		/// RTR is cleared.
		/// <para>Example:<br/>
		/// int id = 9;<br/>
		/// int time = 10;<br/>
		/// int value = 50;<br/>
		/// long data = 60;<br/>
		/// string text = "Hello";<br/>
		/// message.Init(id, CanMessageType.Data, time,
		///   value,
		///   data,
		///   text);</para>
		/// </remarks>
		[CLSCompliant(false)]
		public void Init(int msgId, CanMessageType msgType, long timestamp, params object[] msgData)
		{
			Identifier = msgId;
			Type = msgType;
			Timestamp = timestamp;
			RemoteTransmissionRequest = false;
			DataLength = data.Init(msgData);
		}

		/// <summary>Initializes the message.</summary>
		/// <param name="msgId">Message identifier</param>
		/// <param name="msgType">CAN message type</param>
		/// <param name="timestamp">Timestamp in the 10 us units</param>
		/// <param name="msgData">Message data that have to be sent</param>
		/// <exception cref="ArgumentOutOfRangeException">
		/// msgData.Length &gt; 8
		/// </exception>
		/// <remarks>
		/// The valid width of the message identifier depends on the message type.<br/>
		/// RTR is cleared.
		/// </remarks>
		[System.CLSCompliant(false)]
		public void Init(int msgId, CanMessageType msgType, long timestamp, Array msgData)
		{
			Identifier = msgId;
			Type = msgType;
			Timestamp = timestamp;
			RemoteTransmissionRequest = false;
			DataLength = data.Init(msgData);
		}

		/// <summary>Gets the text representation of the message.</summary>
		/// <returns>Text representation of the message.</returns>
		public override string ToString()
		{
			StringBuilder text = new StringBuilder(80);

			text.Append(((MessagesLost != 0) ? '!' : ' '));
			if (RemoteTransmissionRequest)
			{
				text.AppendFormat("{2}R ID=0x{0:X8} len={1} ", Identifier, DataLength, (Type == CanMessageType.Data) ? 'S' : 'E');
			}
			else
			{
				text.AppendFormat("{2}D ID=0x{0:X8} len={1} ", Identifier, DataLength, (Type == CanMessageType.Data) ? 'S' : 'E');
				if (DataLength > 0)
				{
					// Capped at 23 characters because the nibble can exceed 8; n bytes take n*3-1
					// characters.
					text.Append(data.ToString(), 0, (DataLength > 8) ? 23 : DataLength * 3 - 1);
				}
			}
			return text.ToString();
		}

		#endregion

	}  // CanMessageTs



	/// <summary>CAN message structure (BasicCANXandFD).</summary>
	/// <remarks>The size of the structure is 80 bytes (including time stamp).</remarks>
	[StructLayout(LayoutKind.Explicit)]
	public struct CanMessageX
	{
		#region Type
		internal const byte  NTCAN_RTR             = 0x10;	// 0=normal CAN message, 1=remote transmission request (no effect on CAN FD)
		/// <summary>
		/// Same bit as NTCAN_RTR; which meaning applies depends on NTCAN_FD.
		/// </summary>
		internal const byte  NTCAN_NO_BRS          = 0x10;	// 0=BRS activ for CAN FD, 1=BRS not active for CAN FD 
		internal const byte  NTCAN_NO_DATA         = 0x20;	// frame has no data bytes
		internal const byte  NTCAN_FD              = 0x80;	// frame is FD frame
		internal const int   NTCAN_EXTENDED        = 0x20000000;	// 0=standard frame, 1=extended frame
		internal const int   NTCAN_EVENT           = 0x40000000;	// 1=this is a status message
		internal const int   NTCAN_STD_MASK        = 0x000007FF;	// mask all unused bits in a standard frame
		internal const int   NTCAN_EXT_MASK        = 0x1FFFFFFF;	// mask all unused bits in a extended frame
		internal const int   NTCAN_EVT_MASK        = 0x000000FF;	// mask all unused bits in an event frame

		#endregion

		#region Field

		[FieldOffset(0x00)] private int  id;			// NTCAN message identifier		
		/// <summary>
		/// Bit 7 marks an FD frame. On FD frames bit 4 is NO_BRS and bits 0..3 hold a length code,
		/// not a byte count.
		/// </summary>
		[FieldOffset(0x04)] private byte len;			// bit 0...3: message data length, bit 4: NTCAN_RTR, bit 5: NTCAN_NO_DATA
		[FieldOffset(0x05)] private byte msg_lost;		// number of unread messages	
		[FieldOffset(0x06)] private byte reserved;
		[FieldOffset(0x07)] private byte esi;
		[FieldOffset(0x08)] private CanDataX data;		// message data		
		/// <summary>
		/// The offsets fix the native layout. Data runs from offset 8 to 72, which is room for 64
		/// FD bytes, and the timestamp ends the 80-byte record.
		/// </summary>
		[FieldOffset(72)] private ulong timestamp;	// timestamp	

		#endregion

		#region Operator

		/// <summary>Equal operator to compare two CAN messages.</summary>
		/// <param name="msg1">First message.</param>
		/// <param name="msg2">Second message.</param>
		/// <returns>True, if the both messages are equal; otherwise false.</returns>
		/// <remarks>
		/// The messages are considered as equal, if the identifier, the message type, the data length
		/// and the data is equal. RTR and additional bit combinations are ignored.<br/>
		/// Note: Different messsages are not equal. Instead of using "if (msg1 != msg2) then ..." better use
		/// "if (!(msg1 == msg2)). Other direction make use of the inlining.
		/// </remarks>
		public static bool operator==(CanMessageX msg1, CanMessageX msg2)
		{
			if ((object)msg1 == (object)msg2) return true;
			if ((object)msg1 == null || (object)msg2 == null) return false;
			// Mask 0x9F keeps the FD bit, the length code and bit 4 (RTR, or NO_BRS on FD frames).
			// NO_DATA and bit 6 take no part, and neither do the timestamp and esi.
			if (msg1.id != msg2.id || (msg1.len & 0x9F) != (msg2.len & 0x9F)) return false;
			// FD frames compare all DataLength bytes; classic frames at most eight.
			for (int i=0; i < (msg1.CanFdMessage ? msg1.DataLength : Math.Min((byte)(msg1.len & 0x0F), (byte)8)); i++)
				if (msg1[i] != msg2[i]) return false;
			return true;
		}

		/// \copydoc Ixnedex.IO.Ntcan.CanMessageX.operator==(Ixnedex.IO.Ntcan.CanMessageX,Ixnedex.IO.Ntcan.CanMessageX)
		public static bool operator!=(CanMessageX msg1, CanMessageX msg2)
		{
			return !(msg1 == msg2);
		}

		/// <summary>Conversion operator to convert a CanMessageX object to an short[] object.</summary>
		/// <param name="message">CAN message.</param>
		/// <returns>The data converted to an short[] object.</returns>
		/// <remarks>
		/// This operator provides a convenient way to access the message data as an integer array, e.g. <br/>
		/// short[] result = CanMessageX;<br/>
		/// result[0] = 12;<br/>
		/// for (int i=0; i&lt;result.Length; i++) Console.WriteLine("data{0}: {1}", i, result[i]);<br/>
		/// The lenght of the returned short array is automatically set to NTCAN_MSG_SIZE/sizeof(short).
		/// The supplied message length (DataLength) in CanMessageX is ignored.
		/// Changing the array elements changes the message accordingly.
		/// </remarks>
		[System.CLSCompliant(false)]
		public static implicit operator short[](CanMessageX message)
		{
			return (short[])(message.data);
		}

		/// <summary>Conversion operator to convert a CanMessageX object to an int[] object.</summary>
		/// <param name="message">CAN message.</param>
		/// <returns>The data converted to an int[] object.</returns>
		/// <remarks>
		/// This operator provides a convenient way to access the message data as an integer array, e.g. <br/>
		/// int[] result = CanMessageX;<br/>
		/// result[0] = 12;<br/>
		/// for (int i=0; i&lt;result.Length; i++) Console.WriteLine("data{0}: {1}", i, result[i]);<br/>
		/// The lenght of the returned integer array is automatically set to NTCAN_MSG_SIZE/sizeof(int).
		/// The supplied message length (DataLength) in CanMessageX is ignored.
		/// Changing the array elements changes the message accordingly.
		/// </remarks>
		[System.CLSCompliant(false)]
		public static implicit operator int[](CanMessageX message)
		{
			return (int[])(message.data);
		}

		/// <summary>Conversion operator to convert a CanMessageX object to a long[] object.</summary>
		/// <param name="message">CAN message.</param>
		/// <returns>The data converted to an long object.</returns>
		/// <remarks>
		/// This operator provides a convenient way to access the message data as long e.g. <br/>
		/// long result = CanMessageX;<br/>
		/// result[0] = <i>any data value</i>;<br/>
		/// Console.WriteLine("data: {0}", result);<br/>
		/// The supplied message length (DataLength) in CanMessageX is ignored.
		/// Changing the value changes the message accordingly.
		/// </remarks>
		[System.CLSCompliant(false)]
		public static implicit operator long[](CanMessageX message)
		{
			return (long[])(message.data);
		}
		#endregion

		#region Element Access

		/// <summary>Access to every data byte (first to eighth byte).</summary>
		/// <param name="index">Data index (0 ... 7).</param>
		/// <value>Value of the byte at the index position.</value>
		/// <remarks>
		/// A new standard message can be initializeof by setting first the
		/// frame type (a standard value -> CAN message type <c>Data</c> or CAN FD
		/// message type <c>FdData</c>), then setting the new identifier,
		/// len and msg_lost<br/>
		/// Note: Do not set the bits which are out of the mask size.
		/// </remarks>
		[System.Runtime.CompilerServices.IndexerName("Data")]
		public byte this[int index]
		{
			get { return data[index]; }
			set { data[index] = value; }
		}

		#endregion
		
		#region Properties

		/// <summary>Gets or sets the message identifier.</summary>
		/// <value>The identifier of the message.</value>
		public int Identifier
		{
			get
			{
				// Same mask choice as the other records; the FD bit lives in len and does not
				// affect the identifier width.
				if ((id & 0x60000000) == 0) return id & CanMessageX.NTCAN_STD_MASK;
				else if ((id & CanMessageX.NTCAN_EXTENDED) != 0) return id & CanMessageX.NTCAN_EXT_MASK;
				else return id & CanMessageX.NTCAN_EVT_MASK;
			}
			// Stored with 29 bits and read back by type mask, so 0x1234 on a standard or FD
			// standard frame reads 0x234.
			set { id = (id & 0x60000000) | (value & CanMessageX.NTCAN_EXT_MASK); }
		}

		/// <summary>Gets or sets the message type.</summary>
		/// <value>The CAN message type of the message.</value>
		public CanMessageType Type
		{
			get
			{
				// Status is tested before FD, so the FD bit does not change a status message's
				// reported type.
				if ((id & CanMessageX.NTCAN_EVENT) != 0) return CanMessageType.Status;
				else if ((id & CanMessageX.NTCAN_EXTENDED) != 0)
					return (CanFdMessage) ? CanMessageType.FdExtendedData : CanMessageType.ExtendedData;
				else
					return (CanFdMessage) ? CanMessageType.FdData : CanMessageType.Data;
			}
			set
			{
				switch (value)
				{
					// FD is cleared through CanFdMessage, which also clears NO_BRS, so it does not
					// read as RTR afterwards.
					case CanMessageType.Data:
						id &= unchecked((int)~0x60000000);
						CanFdMessage = false;
						break;
							
					case CanMessageType.ExtendedData:
						id &= ~CanMessageX.NTCAN_EVENT;
						id |= CanMessageX.NTCAN_EXTENDED;
						CanFdMessage = false;
						break;
						
					// FD is set through CanFdMessage, which clears bit 4: the frame starts with
					// bit-rate switching on and no RTR.
					case CanMessageType.FdData:
						id &= unchecked((int)~0x60000000);
						CanFdMessage = true;
						break;
							
					case CanMessageType.FdExtendedData:
						id &= ~CanMessageX.NTCAN_EVENT;
						id |= CanMessageX.NTCAN_EXTENDED;
						CanFdMessage = true;
						break;

					// The FD bit is left as it is; Type still reads Status because event is tested
					// first.
					case CanMessageType.Status:
						id &= ~CanMessageX.NTCAN_EXTENDED;
						id |= CanMessageX.NTCAN_EVENT;
						break;

					default:
						throw new ArgumentOutOfRangeException("value");
				}
			}
		}

		/// <summary>Gets or sets the message data length.</summary>
		/// <value>The data length of the message.</value>
		/// <remarks>
		/// Valid values for CAN messages: 0 ... 8.<br/>
		/// Valid values for CAN FD messages: 0 ... 8, 12, 16, 20, 24, 32, 48, 64.
		/// </remarks>
		/// <exception cref="ArgumentOutOfRangeException">
		/// (DataLength &gt; 8) AND (CanFdMessage = false) OR
		/// (DataLength &gt; 64) OR
		/// not (DataLength in (8 .. 64)
		/// </exception>
		public byte DataLength
		{
			get
			{
				// Codes 0..8 are byte counts. Codes 9..15 map to the FD sizes 12, 16, 20, 24, 32,
				// 48 and 64.
				byte len = (byte)(this.len & 0x0F);
				if (len <= 8) return len;
				switch (len)
				{
					case  9: return 12;
					case 10: return 16;
					case 11: return 20;
					case 12: return 24;
					case 13: return 32;
					case 14: return 48;
					default: return 64;
				}
			}
			// Above 8 the 4-bit field holds an FD length code. A length that is not a valid FD
			// size is rounded up to the next one, not rejected: 13 stores code 10 and reads back
			// 16, 33 stores code 14 and reads back 48. Only values above 64 throw, and the FD flag
			// is not checked here.
			set
			{
				if (value > 8)
				{
					if (value <= (8+4))
						value = 9;
					else if (value <= (8+8))
						value = 10;
					else if (value <= (8+12))
						value = 11;
					else if (value <= (8+16))
						value = 12;
					else if (value <= (8+24))
						value = 13;
					else if (value <= (8+40))
						value = 14;
					else if (value <= (8+56))
						value = 15;
					else
						throw new ArgumentOutOfRangeException("value");
				}
				// Only the low nibble is replaced, so the FD, NO_DATA and RTR/NO_BRS bits survive.
				this.len = (byte)((len & 0xF0) | (value & 0x0F));
			}
		}

		/// <summary>Gets or sets the remote transmission indicator.</summary>
		/// <value>
		/// False: Normal message, the data fields are transmitted.<br/>
		/// True: RTR message, the remote host should send a new message.
		/// </value>
		/// <exception cref="InvalidOperationException">
		/// (value.CanFdMessage = true) AND (value = true)
		/// </exception>
		/// <remarks>
		/// RTR is not supported for CAN FD.
		/// </remarks>
		public bool RemoteTransmissionRequest
		{
			// Bit 4 is shared with NO_BRS, so RTR reads true only when the FD bit is clear. An FD
			// frame with bit-rate switching off never reports RTR.
			get { return (len & (CanMessageX.NTCAN_FD | CanMessageX.NTCAN_RTR)) == CanMessageX.NTCAN_RTR; }
			set
			{
				if (value)
				{
					if ((len & CanMessageX.NTCAN_FD) == CanMessageX.NTCAN_FD)
						throw new InvalidOperationException("CAN FD messages do not support RTR.");
					else
						len |= CanMessageX.NTCAN_RTR;
				}
				else
				{
					// On an FD frame bit 4 is NO_BRS, so clearing RTR there leaves it alone
					// instead of turning bit-rate switching on.
					if ((len & CanMessageX.NTCAN_FD) != CanMessageX.NTCAN_FD)
						len &= unchecked((byte)~(CanMessageX.NTCAN_RTR));
				}
			}
		}

		/// <summary>Gets or sets the CAN FD message indicator.</summary>
		/// <value>
		/// False: Normal CAN message<br/>
		/// True: CAN message is a CAN FD message.
		/// </value>
		public bool CanFdMessage
		{
			get { return (len & CanMessageX.NTCAN_FD) != 0; }
			set
			{
				// Turning FD on also clears bit 4. This drops any RTR and leaves bit-rate
				// switching on by default.
				if (value)
				{
					len |= CanMessageX.NTCAN_FD;
					len &= unchecked((byte)~(CanMessageX.NTCAN_RTR));
				}
				// Turning FD off also clears NO_BRS, which would read as RTR on a classic frame.
				else if ((len & CanMessageX.NTCAN_FD) != 0)
					len &= unchecked((byte)~(CanMessageX.NTCAN_FD | CanMessageX.NTCAN_NO_BRS));
			}
		}

		/// <summary>Gets or sets the bit-rate switch indicator.</summary>
		/// <value>
		/// False: Bit-rate switching is not active, the standard bit-rate is used<br/>
		/// True: Bit-rate switching is active, the alternative bit-rate is used.
		/// </value>
		/// <exception cref="InvalidOperationException">
		/// (value.CanFdMessage = false)
		/// </exception>
		/// <remarks>
		/// Only supported by CAN FD (<c>CanFdMessage</c> = true)
		/// </remarks>
		public bool BitRateSwitch
		{
			// Bit 4 means NO_BRS on FD frames, so this reads true unless both the FD bit and bit 4
			// are set. With the FD bit clear it always returns true, so the value only has meaning
			// for FD frames.
			get { return (len & (CanMessageX.NTCAN_FD | CanMessageX.NTCAN_RTR)) != (CanMessageX.NTCAN_FD | CanMessageX.NTCAN_RTR); }
			set
			{
				// Setting is refused on classic frames because bit 4 is their RTR bit. On FD
				// frames true clears bit 4 and false sets it.
				if ((len & CanMessageX.NTCAN_FD) == 0)
					throw new InvalidOperationException("Classical CAN messages do not support BRS.");
				else if (value)
					len &= unchecked((byte)~(CanMessageX.NTCAN_RTR));
				else
					len |= CanMessageX.NTCAN_RTR;
			}
		}

		/// <summary>Gets the number of lost messages after this message.</summary>
		public short MessagesLost
		{
			get { return msg_lost; }
			// COMMENT: The setter is purposely missing.
		}

		/// <summary>Timestamp.</summary>
		/// <value>Raw timestamp in 10 us units.</value>
		[System.CLSCompliant(false)]
		public long Timestamp
		{
			// Bit-exact reinterpretation of the stored ulong; large raw values read negative.
			get { return (long)timestamp; }
			set { timestamp = (ulong)value; }
		}

		#endregion

		#region Methods

		/// <summary>Compares the message with another message or object.</summary>
		/// <param name="obj">Another message or object.</param>
		/// <returns>True, if the object has same the same value; otherwise false.</returns>
		/// <exception cref="System.ArgumentException">
		/// obj is not an object of type Ixnedex.IO.Ntcan.CanMessageX.
		/// </exception>
		/// <remarks>For the definition of equal see the equal operator in this class.</remarks>
		public override bool Equals(object obj)
		{
			if (obj is CanMessageX) return (this == (CanMessageX)obj);
			throw new ArgumentException("object is not a CanMessageX");
		}

		/// <summary>Computes the hash code of the message.</summary>
		/// <returns>The hash code of the message.</returns>
		public override int GetHashCode()
		{
			// Equal messages share id, so the hash agrees with ==.
			return id;
		}

		/// <summary>Clears the message (sets the message to an empty normal message).</summary>
		public void Clear()
		{
			id = 0;
			len = 0;
			msg_lost = 0;
			reserved = 0;
			esi = 0;
			timestamp = 0;
		}

		/// <summary>Initializes the message.</summary>
		/// <param name="msgId">Message identifier</param>
		/// <param name="msgType">CAN message type</param>
		/// <param name="msgLength">Number of valid data bytes that have to be sent: 0 ... 8 (CAN) or 64 (CAN FD)</param>
		/// <param name="timestamp">Timestamp in the 10 us units</param>
		/// <exception cref="ArgumentOutOfRangeException">
		/// (msgLength &gt; 8) AND (CanFdMessage = false) OR
		/// (msgLength &gt; 64) OR
		/// not (msgLength in (8 .. 64)
		/// </exception>
		/// <remarks>The valid width of the message identifier depends on the message type.</remarks>
		[System.CLSCompliant(false)]
		public void Init(int msgId, CanMessageType msgType, byte msgLength, long timestamp = 0)
		{
			Identifier = msgId;
			Type = msgType;
			// Defaults to 0 when omitted, so the Init overloads that take data always leave a zero
			// timestamp.
			Timestamp = timestamp;
			// Type is set before this line, so CanFdMessage already reflects msgType. Classic
			// frames silently clamp the length to 8 instead of throwing.
			DataLength = (CanFdMessage) ? msgLength : Math.Min((byte)8, msgLength);
		}

		/// <summary>Initializes the message.</summary>
		/// <param name="msgId">Message identifier</param>
		/// <param name="msgType">CAN message type</param>
		/// <param name="msgData">Message data that have to be sent</param>
		/// <exception cref="ArgumentOutOfRangeException">
		/// (msgData.Length &gt; 8) AND (CanFdMessage = false) OR
		/// (msgData.Length &gt; 64) OR
		/// not (msgData.Length in (8 .. 64)
		/// </exception>
		/// <remarks>
		/// The valid width of the message identifier depends on the message type.
		/// <para>Example:<br/>
		/// int id = 9;<br/>
		/// int value = 50;<br/>
		/// long data = 60;<br/>
		/// string text = "Hello";<br/>
		/// message.Init(id, CanMessageType.Data,
		///   value,
		///   data,
		///   text);</para>
		/// </remarks>
		[System.CLSCompliant(false)]
		public void Init(int msgId, CanMessageType msgType, params object[] msgData)
		{
			// data.Init runs before any header field is set. It writes from offset 0 and returns
			// the byte count that becomes DataLength. RTR is not touched here.
			Init(msgId, msgType, data.Init(0, msgData), 0);
		}

		/// <summary>Initializes the message.</summary>
		/// <param name="msgId">Message identifier</param>
		/// <param name="msgType">CAN message type</param>
		/// <param name="msgData">Message data that have to be sent</param>
		/// <exception cref="ArgumentOutOfRangeException">
		/// (msgData.Length &gt; 8) AND (CanFdMessage = false) OR
		/// (msgData.Length &gt; 64) OR
		/// not (msgData.Length in (8 .. 64)
		/// </exception>
		/// <remarks>
		/// The valid width of the message identifier depends on the message type.
		/// </remarks>
		[System.CLSCompliant(false)]
		public void Init(int msgId, CanMessageType msgType, Array msgData)
		{
			// Same order as the params overload: the bytes are written first, then the header and
			// a zero timestamp.
			Init(msgId, msgType, data.Init(0, msgData), 0);
		}

		/// <summary>Updates the message with contiguous data.</summary>
		/// <param name="offset">Start offset within the message data.</param>
		/// <param name="msgData">Message data that shall be updated. Supported types
		/// are <see cref="Char"/>, <see cref="Byte"/>, <see cref="SByte"/>,
		/// <see cref="Int16"/>, <see cref="UInt16"/>, <see cref="Int32"/>,
		/// <see cref="UInt32"/>, <see cref="Int64"/>, <see cref="UInt64"/>,
		/// <see cref="Single"/>, <see cref="Double"/> and <see cref="String"/>.</param>
		/// <returns>Total data length.</returns>
		/// <exception cref="IndexOutOfRangeException">
		/// (offset &lt; 0) OR
		/// (msgData.Length + offset) &gt; (8 or 64)
		/// </exception>
		/// <exception cref="InvalidCastException">
		/// msgData contains an unexpected data type
		/// </exception>
		/// <remarks>
		/// If the requested data update does not fit into the data area of a CAN / CAN FD message,
		/// an exception is thrown and the message will not be changed.<br/>
		/// The method does not change the message like identifier or data length.
		/// </remarks>
		public int Update(int offset, Array msgData)
		{
			// Only the data bytes change. DataLength stays as it was, so a caller that grows the
			// payload must set the length itself.
			return data.Init(offset, msgData);
		}

		/// <summary>Gets the text representation of the message.</summary>
		/// <returns>Text representation of the message.</returns>
		public override string ToString()
		{
			StringBuilder text = new StringBuilder(80);

			text.Append(((MessagesLost != 0) ? '!' : ' '));
			if (CanFdMessage)
			{
				if (BitRateSwitch)
					text.AppendFormat("F{2}B ID=0x{0:X8} len={1} ", Identifier, DataLength, (Type == CanMessageType.FdData) ? 'S' : 'E');
				else
					text.AppendFormat("F{2}N ID=0x{0:X8} len={1} ", Identifier, DataLength, (Type == CanMessageType.FdData) ? 'S' : 'E');
				if (DataLength > 0)
				{
					// There is no cap here because FD lengths run to 64 bytes, giving 64*3-1 = 191
					// characters.
					text.Append(data.ToString(), 0, DataLength * 3 - 1);
				}
			}
			else
			{
				if (RemoteTransmissionRequest)
				{
					// Compared against Data, so extended and status frames print 'E'.
					text.AppendFormat("C{2}R ID=0x{0:X8} len={1} ", Identifier, DataLength, (Type == CanMessageType.Data) ? 'S' : 'E');
				}
				else
				{
					text.AppendFormat("C{2}D ID=0x{0:X8} len={1} ", Identifier, DataLength, (Type == CanMessageType.Data) ? 'S' : 'E');
					if (DataLength > 0)
					{
						// A classic frame can still hold a length code above 8 set through
						// DataLength, so the slice stays capped at eight bytes.
						text.Append(data.ToString(), 0, (DataLength > 8) ? 23 : DataLength * 3 - 1);
					}
				}
			}
			return text.ToString();
		}

		#endregion

	}  // CanMessageX

}
