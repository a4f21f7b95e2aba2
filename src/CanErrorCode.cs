namespace Ixnedex.IO.Ntcan
{
	/// <summary>
	/// Represents a CAN error code.
	/// </summary>
	public enum CanErrorCode
	{
		/// <summary>
		/// No error.
		/// </summary>
		Success = 0,

		/// <summary>
		/// Timeout waiting for a message.
		/// </summary>
		ReceiveTimeout = unchecked((int)0xE0000001),
		/// <summary>
		/// Timeout waiting for a free transmit fifo entry.
		/// </summary>
		TransmitTimeout = unchecked((int)0xE0000002),
		/// <summary>
		/// Error during delivering the message to the CAN bus.
		/// </summary>
		TransmitError = unchecked((int)0xE0000004),
		/// <summary>
		/// CAN controller off bus due to wrong baudrand or bit error.
		/// Check CAN controller status.
		/// </summary>
		OffBus = unchecked((int)0xE0000005),
		/// <summary>
		/// CAN controller busy
		/// </summary>
		ControllerBusy = unchecked((int)0xE0000006),
		/// <summary>
		/// CAN controller is in error warning state.
		/// Check CAN controller status.
		/// </summary>
		ErrorWarn = unchecked((int)0xE0000007),
		/// <summary>
		/// No CAN identifier enabled via <see cref="CanPort.IdAdd"/>.
		/// This error occurs during read or write operation.
		/// </summary>
		NoIdEnabled = unchecked((int)0xE0000009),
		/// <summary>
		/// Multiple activation of CAN identifier.
		/// Already enabled before via  by <see cref="CanPort.IdAdd"/>.
		/// </summary>
		IdAlreadyEnabled = unchecked((int)0xE000000A),
		/// <summary>
		/// Tried to deactivate not enabled CAN identifier or remove a CAN identifier,
		/// which was not activated. <see cref="CanPort.IdAdd"/>.
		/// </summary>
		IdNotEnabled = unchecked((int)0xE000000B),
		/// <summary>
		/// Invalid firmware of CAN interface.
		/// </summary>
		InvalidFirmware = unchecked((int)0xE000000D),
		/// <summary>
		/// CAN message lost.
		/// There are too much messages to handle by the driver.
		/// Messages are obsolete.
		/// </summary>
		MessageLost = unchecked((int)0xE000000E),
		/// <summary>
		/// Board replugged or fatal hardware error.
		/// </summary>
		InvalidHardware = unchecked((int)0xE000000F),
		/// <summary>
		/// Asynchronous write pending.
		/// Try again later.
		/// </summary>
		PendingWrite = unchecked((int)0xE0000010),
		/// <summary>
		/// Asynchronous read pending.
		/// Try again later.
		/// </summary>
		PendingRead = unchecked((int)0xE0000011),
		/// <summary>
		/// Driver is outdated or DLL version does not fit the driver version.
		/// Please make sure that ntcan.dll is in your path `and the esdcan driver is up-t-date.
		/// </summary>
		InvalidDriver = unchecked((int)0xE0000012),
		/// <summary>
		/// Controller has been changed to the error passive state.
		/// Check CAN controller status.
		/// </summary>
		ErrorPassive = unchecked((int)0xE0000016),
		/// <summary>
		/// Controller has been set to automatic baudrate mode (user interface only).
		/// </summary>
		ErrorNoBaudrate = unchecked((int)0xE0000017),
		/// <summary>
		/// Acknowledged message was send in listen only mode.
		/// This error occurs if a message has transmission bit CMSGF.RTR set.
		/// </summary>
		ErrorListenOnlyMode = unchecked((int)0xE0000018),
		/// <summary>
		/// Timeout on SOCKETCAN interface.
		/// </summary>
		SocketTimeout = unchecked((int)0xE0000080),
		/// <summary>
		/// Timeout of SOCKETCAN communictaion interface.
		/// </summary>
		SocketCommandTimeout = unchecked((int)0xE0000081),
		/// <summary>
		/// SOCKETCAN server could not be contacted
		/// </summary>
		HostNotFound = unchecked((int)0xE0000082),
		/// <summary>
		/// Parameter check failed
		/// </summary>
		InvalidParameter = 87,
		///<summary>
		/// Specified net is not available or resource allocation error
		/// </summary>
		InvalidHandle = 6,
		/// <summary>
		/// Normal in en asynchronous mode. The type of pending operation 
		/// used by the driver (e.g. read or write) is equal to the type of operation referenced by the resource.
		/// </summary>
		IOIncomplete = 996,
		/// <summary>
		/// Normal in en asynchronous mode. Another operation is pending (e.g. read or write) and 
		/// another asynchronous operation (e.g. write of read) is active
		/// </summary>
		IOPending = 997,
		/// <summary>
		/// Can not open, requested CAN controller not supported
		/// </summary>
		NetNotFound = 2,
		/// <summary>
		/// Could not enqueue asynchronous I/O (e.g. driver out of memory)
		/// </summary>
		InsufficientResources = 1450,
		/// <summary>
		/// Aborted on call of canExit during a pending I/O operation 
		/// (e.g. canWrite is blocking in one thread and canExit was called by another thread).
		/// </summary>
		OperationAborted = 995,
		/// <summary>
		/// Wrong passive open or remote active open (Linux socket interface only).
		/// </summary>
		WrongDeviceState = 21,
		/// <summary>
		/// Pending I/O aborted, e.g. driver unloaded or device removed (hot plug-out) or Close-Port called.
		/// </summary>
		HandleForcedClose = 38,
		/// <summary>
		/// Not implemented
		/// </summary>
		NotImplemented = 1,
		/// <summary>
		/// Function is not supported for this hardware (e.g. acceptance filters).
		/// </summary>
		NotSupported = 50
	}
}
