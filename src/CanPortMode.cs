using System;

namespace Ixnedex.IO.Ntcan
{
	/// <summary>
	/// Represents the operation mode of CAN port.
	/// </summary>
	[Flags]
	public enum CanPortMode
	{
		/// <summary>
		/// FIFO based operation mode, default configuration
		/// </summary>
		FifoMode = 0x00000000,

		/// <summary>
		/// Switch to operation mode where the unit is controlled by a list of event objects.
		/// The events could be mapped to one/many CAN net(s).
		/// </summary>
		ObjectMode = 0x10000000,

		/// <summary>
		/// Do not send echoes of messages (default).
		/// A message sent by a net will not be part of the corresponding receive queue.
		/// </summary>
		NoInteraction = 0x00000100,

		/// <summary>
		/// Send echo message (MarkInteraction)
		/// A message sent by a net will be part of the corresponding receive queue, but marked with a "send" 
		/// flag. An enable identifier is not necessary to receive a message marked as "send" message. 
		/// This mode allows a net to receive a message which was sent from the same net.
		/// Each sent message must be acknowledged! Otherwise, the transmit FIFO will be blocked!
		/// </summary>
		MarkInteraction = 0x00000200,

		/// <summary>
		/// Operate with internal loop back mode for testmessages. Messages sent from any CAN net will 
		/// be returned with bit <see cref="CanMessageFlags.Selftest"/> set in <see cref="CanMessageFlags"/>.
		/// This mode differs between incoming test messages and other messages which are send to the CAN bus. 
		/// Test messages must be acknowledged, all others don't. (Introduced with boards driver version greater 2.1.2.)
		/// Deprecated, use CAN_MODE_NO_INTERACTION with Bit CMSGF.SELFTEST instead!
		/// </summary>
		LocalEcho = 0x00000400,

		/// <summary>
		/// Messages tagged as Remote Transmission Request (CMF.RTR) will not be send to the CAN bus.
		/// </summary>
		NoRTR = 0x00000010,

		/// <summary>
		/// This mode can be used in DeviceNet networks in order to allow the discovery of current active 
		/// nodes without disturbingthe traffic. When emulating a DeviceNet node, take care to set bit NO_DATA 
		/// for NET_ARG.enable (See DeviceNet documentation!)
		///  i.e. 
		///   NET_ARG.enable.id = (uint_t)0x2001; ..ENABLE_TYPE_11_BIT;
		///   NET_ARG.enable.idmask = 0x27FF; ..ENABLE_TYPE_11_BIT;
		///   NET_ARG.mode = NETMODE_DEFAULT | NO_DATA;
		/// </summary>
		NoData = 0x00000020,

		/// <summary>
		/// Full 48Bit hardware-timestamps in 'tx'-messages
		/// </summary>
		TimestampedTx = 0x00020000,

		/// <summary>
		///  CAN FD controller operation mode
		/// </summary>
		CanFd = 0x00040000,
	}
}
