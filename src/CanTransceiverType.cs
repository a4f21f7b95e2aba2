namespace Ixnedex.IO.Ntcan
{
	/// <summary>
	/// CAN transceiver model
	/// </summary>
	public enum CanTransceiverType : byte
	{
		/// <summary>
		/// NXP PCA82C251
		/// </summary>
		PCA82C251 = 0,
		/// <summary>
		/// TI SN65HVD251
		/// </summary>
		SN65HVD251 = 1,
		/// <summary>
		/// TI SN65HVD265
		/// </summary>
		SN65HVD265 = 2,
		/// <summary>
		/// Microchip MCP2561FD
		/// </summary>
		MCP2561FD = 3,
		/// <summary>
		/// TCAN 1051G
		/// </summary>
		TCAN1015G = 4,
		/// <summary>
		/// TI SN65HVD230
		/// </summary>
		SN65HVD230 = 5
	}
}
