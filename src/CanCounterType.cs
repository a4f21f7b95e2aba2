namespace Ixnedex.IO.Ntcan
{
	/// <summary>
	/// Counter Type for CAN Frame Scheduler
	/// </summary>
	public enum CanCounterType : int
	{
		/// <summary>
		/// The member <b>CScheduleData.CScheduler.count_XXX</b> should be ignored. None  of the counter should be use.
		/// If canceling a CAN frame the at least one count value must be on eimplemented counter.	 
		/// </summary>
		None = 0,
		/// <summary>
		/// byte-ncrement
		/// (byte) 0,1,2,....,255,0,
		/// </summary>
		IncrementerUInt8 = 0x0100,
		/// <summary>
		/// word-ncrement
		/// (word) 0,1,65535,0,...
		/// </summary>
		IncrementerUInt16 = 0x0200,
		/// <summary>
		/// dword-increment
		/// (dword) 0,1,...,4294967295,0,
		/// </summary>
		IncrementerUInt32 = 0x0300,
		/// <summary>
		/// byte-decrement
		/// (byte) 0,255,...,1,0,
		/// </summary>
		DecementerUInt8 = 0x0400,
		/// <summary>
		/// word-decrement
		/// (word) 0,65535,....,1,0
		/// </summary>
		DecementerUInt16 = 0x0500,
		/// <summary>
		/// dword-decrement
		/// (dword) 0,4294967295,...,1,0
		/// </summary>
		DecementerUInt32 = 0x0600
	}
}
