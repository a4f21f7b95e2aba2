using System;

namespace Ixnedex.IO.Ntcan
{
	/// <summary>
	/// Can Bit Rate Flags
	/// </summary>
	[Flags]
	public enum CanBitRateFlags
	{
		/// <summary>
		/// no flags
		/// </summary>
		None = 0x00000000,

		/// <summary>
		/// select CAN FD baudrate
		/// </summary>
		CanFdMode = 0x00000001,

		/// <summary>
		/// listen only
		/// </summary>
		ListenOnlyMode = 0x00000002,

		/// <summary>
		///  Self reception (useful for development or diagnostics). 
		///  This feature is ignored if "echo switch off" was supported during <see cref="CanPort.Open"/>.
		/// </summary>
		SelfTestMode = 0x00000004,

		/// <summary>
		/// Triple sampling mode. Poor CAN signal shape can be compensated by sampling the signals three times instead of one.
		/// Note: The TCAN1057 on PEAKCANFD interface currently cannot operate in triple sampling mode.
		/// </summary>
		TripleSamplingMode = 0x00000008,

		/// <summary>
		/// Enable transmit pausing mode.
		/// If a CAN controller wins arbitration in 5 transmissions in a row, the transceiver restricts
		/// this CAN controller to win arbitration of the following message if a dominant bit was detected.
		/// </summary>
		TransmitPauseMode = 0x00000010,
	}
}
