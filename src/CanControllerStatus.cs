namespace Ixnedex.IO.Ntcan
{
	/// <summary>
	/// CAN Controller status
	/// </summary>
	public enum CanControllerStatus : int
	{
		/// <summary>
		/// OK 
		/// </summary>
		StatusOk = 0,

		/// <summary>
		/// active error warning
		/// </summary>
		ErrorWarningLimit = 0x0040,

		/// <summary>
		/// error passive
		/// </summary>
		ErrorPassive = 0x0080,

		/// <summary>
		/// bus off
		/// </summary>
		BusOff = 0x00C0
	}
}
