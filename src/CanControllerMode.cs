namespace Ixnedex.IO.Ntcan
{
	/// <summary>
	/// The mode of CAN controller.
	/// </summary>
	public enum CanControllerMode : int
	{
		/// <summary>
		/// Operating mode; 
		/// send/receive of Active and Pervive messages enabled;
		/// send/receive of remote frames disabled
		/// </summary>
		Connected = 0x0000,

		/// <summary>
		/// Listen mode:
		/// receive of active messages enabled;
		/// receive of passive messages disabled;
		/// send of actice messages disabled 
		/// (=write and CmsgScheduling succeed but ignored);
		/// remote Frames disabled
		/// </summary>
		ListenOnly = 0x40000000,

		/// <summary>
		/// IQSignal: BusOn triggers baudrate search, turns off busevent.
		/// IfModeAuto: BusOn triggers baudrate search
		/// </summary>
		AutoBaudrate = unchecked((int)0x7FFFFFFE),

		/// <summary>
		/// IQSignal: Disable(none Busoff event; CANDRV ignores baudrate change request)
		/// IfModeAuto: Disable
		/// </summary>
		Disconnected = unchecked((int)0x7FFFFFFF)
	}
}
