using System;

namespace Ixnedex.IO.Ntcan
{
	/// <summary>
	/// CAN port features
	/// </summary>
	[Flags]
	public enum CanPortFeatures : int
	{
		/// <summary>
		/// full CAN controller
		/// </summary>
		FullCanController = 0x00000001,

		/// <summary>
		/// extended frames
		/// </summary>
		ExtendedFrames = 0x00000002,

		/// <summary>
		/// DeviceNet
		/// </summary>
		DeviceNet = 0x00000004,

		/// <summary>
		/// cyclic transmit support
		/// </summary>
		CyclicTransmitSupport = 0x00000008,

		/// <summary>
		/// supports OBJECT_BUF_MODE 
		/// </summary>
		ObjectMode = 0x00000010,

		/// <summary>
		/// hardware Timestamp in tx/rx CMSG structures
		/// </summary>
		Timestamp = 0x00000020,

		/// <summary>
		/// supports mode bit CMSGF_LISTENONLY
		/// in this case CMSGF_TXECHO, CMSGF_SELFTEST and CMSGF_ACK must be cleared too
		/// </summary>
		ListenOnly = 0x00000040,

		/// <summary>
		/// supports connected maintenance on busoff
		/// </summary>
		SmartDisconnect = 0x00000080,

		/// <summary>
		/// for IXNEDEX internal use only
		/// </summary>
		LocalEcho = 0x00000100,

		/// <summary>
		/// ID Filter feature (CanIdAdd, CanIdDelete) is handled in HW, else FIFO filter 
		/// </summary>
		SmartIdFilter = 0x00000200,

		/// <summary>
		/// this feature makes no sense, because on CAN layer it is NOT possible to *gurantee*
		/// an exact transmision time, because of bit stuffing and bus arbitration! Do not use!
		/// </summary>
		Scheduling = 0x00000400,

		/// <summary>
		/// supports diag commands: CMD_STATISTIC, CMD_GET_CTRLSTATE, CMD_GET_TIMEBASE
		/// </summary>
		ExtendedDiagnostic = 0x00000800,

		/// <summary>
		/// supports error injection, with user interface CAN_CMD_EIF_LOAD_PATTERN etc.
		/// </summary>
		ErrorInjection = 0x00001000,

		/// <summary>
		/// IRIG-B support (connector supports receiving IRIG-B pulses)
		/// </summary>
		IrigB = 0x00002000,

		/// <summary>
		/// PXI support (connector supports PXI trigger in/out)
		/// </summary>
		Pxi = 0x00004000,

		/// <summary>
		/// CAN FD controller
		/// </summary>
		CanFd = 0x00008000,

		/// <summary>
		/// controller supports self test mode
		/// </summary>
		SelfTest = 0x00010000,

		/// <summary>
		/// controller provides triple sampling function
		/// </summary>
		TripleSampling = 0x00020000,

		/// <summary>
		/// controller supports transmit pausing function
		/// </summary>
		TransmitPause = 0x00040000,

		/// <summary>
		/// CAN LIN
		/// </summary>
		Lin = unchecked((int)0x80000000),
	}
}
