namespace Ixnedex.IO.Ntcan
{
	/// <summary>
	/// Represents the Callback Hanldler with can frames
	/// that is executed when receiving CAN frames for <see cref="CanPort"/>.
	/// </summary>
	/// <param name="cmsgArray">Can frames array</param>
	/// <param name="entries">The number of can frames entries</param>
	public delegate void CanDataHandler<TCanMessage>(ref TCanMessage[] cmsgArray, ref int entries);
}
