namespace Ixnedex.IO.Ntcan
{
	/// <summary>
	/// CAN Controller Type
	/// </summary>
	public enum CanControllerType : byte
	{
		/// <summary>
		/// CAN controller: Philips SJA1000
		/// </summary>
		SJA1000 = 0,
		/// <summary>
		/// CAN controller: Intel 82527
		/// </summary>
		I82527 = 1,
		/// <summary>
		/// CAN controller: Motorola MBX
		/// </summary>
		MBX = 2,
		/// <summary>
		/// CAN controller: LPC2X
		/// </summary>
		LPC2X = 3,
		/// <summary>
		/// CAN controller: MSCAN
		/// </summary>
		MSCAN = 4,
		/// <summary>
		/// CAN controller: ATSAM
		/// </summary>
		ATSAM = 5,
		/// <summary>
		/// CAN controller: Ixnedex ACC40X/326X
		/// </summary>
		ESDACC = 6,
		/// <summary>
		/// CAN controller: ST STM32
		/// </summary>
		STM32 = 7,
		/// <summary>
		/// CAN controller: BOSCH CC770
		/// </summary>
		CC770 = 8,
		/// <summary>
		/// CAN controller: SPEAR
		/// </summary>
		SPEAR = 9,
		/// <summary>
		/// CAN controller: FreesaleFlexCan
		/// </summary>
		FLEXCAN = 10,
		/// <summary>
		/// CAN controller: TI Sitara
		/// </summary>
		SITARA = 11,
		/// <summary>
		/// CAN controller: Microchip MCP2515
		/// </summary>
		MCP2515 = 12,
		/// <summary>
		/// CAN controller: Bosch M_CAN
		/// </summary>
		MCAN = 13,
		/// <summary>
		/// CAN controller: Cast M_CAN
		/// </summary>
		CAST = 14,
		/// <summary>
		/// ESDLIN
		/// </summary>
		ESDLIN = 16,
		/// <summary>
		/// CAN controller: MSAM
		/// </summary>
		MSAM = 17
	}
}
