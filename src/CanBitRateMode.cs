namespace Ixnedex.IO.Ntcan
{
	/// <summary>
	/// Represents the operation mode to set CAN controller baud rate.
	/// </summary>
	public enum CanBitRateMode
	{
		/// <summary>
		/// IXNEDEX CIA table
		/// </summary>
		IxnedexCiaTable = 0,

		/// <summary>
		/// Direct BTR value
		/// </summary>
		DirectBtr = 1,

		/// <summary>
		/// Numerical value in Hz (Hertz)
		/// </summary>
		NumericalValue = 2,

		/// <summary>
		/// Canonical BTR value
		/// </summary>
		CanonicalBtr = 3,

		/// <summary>
		/// None, delete CAN bit rate settings
		/// </summary>
		None = 4,
	}
}
