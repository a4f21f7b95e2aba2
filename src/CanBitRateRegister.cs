/*
 * Stores a raw bit timing register value in one 32-bit field, kept to its low 28 bits by the int
 * constructor and the Btr setter. The deprecated byte-wise members treat the low 16 bits as two
 * registers, Btr0 in the high byte and Btr1 in the low byte.
 */
using System;

namespace Ixnedex.IO.Ntcan
{
    public class CanBitRateRegister
    {
        UInt32 btrRegs;

        public CanBitRateRegister()
        {
        } // CanBitRateRegister()

        [Obsolete("CanBitRateRegister(Byte btr0, Byte btr1) has been deprecated." + 
                  " Please use CanBitRateRegister(Int32 btr) instead.")]
        public CanBitRateRegister(Byte btr0, Byte btr1)
        {
            // Example: btr0 0x01 and btr1 0x1C give 0x011C.
            btrRegs = (UInt32)( (btr0 << 8) | btr1 );
        } // CanBitRateRegister()

        public CanBitRateRegister(int btr)
        {
            btrRegs = (UInt32)(btr & 0x0fffffff);
        } // CanBitRateRegister()

        [Obsolete("CanBitRateRegister.Btr0 has been deprecated. Please use CanBitRateRegister.Btr instead.")]
        public Byte Btr0
        {
            get { return (Byte)((btrRegs >> 8) & 0xff); }
            set 
            { 
                // Keeps only the Btr1 byte, so any bits above 16 are dropped before the new high
                // byte goes in.
                btrRegs &= 0x000000ff; 
                btrRegs |= (uint)(value << 8); 
            }
        } // Btr0

        [Obsolete("CanBitRateRegister.Btr1 has been deprecated. Please use CanBitRateRegister.Btr instead.")]
        public Byte Btr1
        {
            get { return (Byte)(btrRegs & 0xff); }
            set 
            { 
                btrRegs &= 0x0000ff00; 
                btrRegs |= (uint)value; 
            }
        } // Btr1

        public int Btr
        {
            get { return (int)btrRegs; }
            set { btrRegs = (uint)(value & 0x0fffffff); }
        } // Btr
    } // class CanBitRateRegister
} // namespace Ixnedex.IO.Ntcan
