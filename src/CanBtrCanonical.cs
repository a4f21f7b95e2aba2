using System.Runtime.InteropServices;

namespace Ixnedex.IO.Ntcan
{
    /// <summary>
    /// Parameters of a canonical bit timing register
    /// </summary>
    /// <remarks>
    /// Not to be confused with the specific layout of a CAN controller bit timing register
    /// </remarks>
    [StructLayout(LayoutKind.Explicit)]
    [System.CLSCompliant(false)]
    public struct CanBtrCanonical
    {
        [FieldOffset(0)]
        private readonly ushort brp; // baudrate prescaler

        [FieldOffset(2)]
        private readonly ushort tseg1; // time segment 1

        [FieldOffset(4)]
        private readonly ushort tseg2; // time segment 2

        [FieldOffset(6)]
        private readonly ushort sjw; // synchronization jump width

        public CanBtrCanonical(ushort brp, ushort tseg1, ushort tseg2, ushort sjw)
        {
            this.brp = brp;
            this.tseg1 = tseg1;
            this.tseg2 = tseg2;
            this.sjw = sjw;
        } // CanBtrCanonical
    } // struct CanBtrCanonical
} // namespace Ixnedex.IO.Ntcan
