namespace Ixnedex.IO.Ntcan
{
	/// <summary>
	/// Represents the type of <b>CMSG_FRAME</b> structure.
	/// </summary>
	public enum CanMessageType : int
	{
		/// <summary>
		/// CANopen frame using 11 bit identifier 
		/// </summary>
		Data = 0,

		/// <summary>
		/// DeviceNet frame using 29 bit identifier 
		/// </summary>
		ExtendedData = 1,

		/// <summary>
		/// CAN FD frame using 11 bit identifier 
		/// </summary>
		FdData = 2,

		/// <summary>
		/// CAN FD frame using 29 bit identifier 
		/// </summary>
		FdExtendedData = 3,

		/// <summary>
		/// Error Frame
		/// </summary>
		Status = unchecked((int)0x40000000)
	}
}
