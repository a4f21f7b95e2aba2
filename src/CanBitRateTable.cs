namespace Ixnedex.IO.Ntcan
{
	/// <summary>
	/// Represents tha baud rate settings in each mode.
	/// </summary>
	public enum CanBitRateTable
	{
		/// <summary>
		/// 1000 kBaud
		/// </summary>
		Cia1000KBit = 0,
		/// <summary>
		/// 666,666 kBaud
		/// </summary>
		Ixnedex666666Bit = 1,
		/// <summary>
		/// 500 kBaud
		/// </summary>
		Cia500KBit = 2,
		/// <summary>
		/// 333,333 kBaud
		/// </summary>
		Ixnedex333333Bit = 3,
		/// <summary>
		/// 250 kBaud
		/// </summary>
		Cia250KBit = 4,
		/// <summary>
		/// 166,666 kBaud
		/// </summary>
		Ixnedex166666Bit = 5,
		/// <summary>
		/// 125 kBaud
		/// </summary>
		Cia125KBit = 6,
		/// <summary>
		/// 100 kBaud
		/// </summary>
		Cia100KBit = 7,
		/// <summary>
		/// 66,666 kBaud
		/// </summary>
		Ixnedex66666Bit = 8,
		/// <summary>
		/// 50 kBaud
		/// </summary>
		Cia50KBit = 9,
		/// <summary>
		/// 33,333 kBaud
		/// </summary>
		Ixnedex33333Bit = 10,
		/// <summary>
		/// 20 kBaud
		/// </summary>
		Cia20KBit = 11,
		/// <summary>
		/// 12,500 kBaud
		/// </summary>
		Ixnedex12500Bit = 12,
		/// <summary>
		/// 10 kBaud
		/// </summary>
		Cia10KBit = 13,
		/// <summary>
		/// 800 kBaud
		/// </summary>
		Cia800KBit = 14,
		/// <summary>
		/// 83,300 kBaud
		/// </summary>
		Ixnedex83300Bit = 16,
		/// <summary>
		/// 2000 kBaud
		/// </summary>
		Cia2000KBit = 17,
		/// <summary>
		/// 4000 kBaud
		/// </summary>
		Cia4000KBit = 18,
		/// <summary>
		/// 5000 kBaud
		/// </summary>
		Cia5000KBit = 19,
		/// <summary>
		/// 8000 kBaud
		/// </summary>
		Cia8000KBit = 20,
		/// <summary>
		/// 10000 kBaud
		/// </summary>
		Cia10000KBit = 21,
		/// <summary>
		/// no change, only fill <b>CanBaudRateConfig</b> structure.
		/// </summary>
		None = -1
	}
}
