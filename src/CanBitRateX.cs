/*
 * Builds the extended native bit-rate structure baudX, whose mode field tells which member of its
 * arb and data parts is in use: a table index, a numeric rate, a canonical timing set or a
 * controller register value. Each Initialize overload writes mode, flags and both parts together,
 * so one call fully replaces the previous setting. Caller flags pass through BitRateFlagMask,
 * which strips CanFdMode; only the two-rate overloads set that bit, and the single-rate ones clear
 * the data part. BitRateMode and OperationMode only read baudX back.
 */
using System;

namespace Ixnedex.IO.Ntcan
{
    public class CanBitRateX
    {
        /// <summary>
        /// Its mode and flags fields are ushort, so every store narrows the enum values with a
        /// cast.
        /// </summary>
        internal SafeNativeMethods.NTCAN_BAUDRATE_X baudX;
        /// <summary>
        /// Removes CanFdMode from caller flags, so the choice of overload alone decides whether the
        /// data phase is used.
        /// </summary>
        internal const CanBitRateFlags BitRateFlagMask = ~CanBitRateFlags.CanFdMode;

        /// <summary>
        /// Mode numbers as stored in baudX.mode; the getters compare against them after a cast to
        /// ushort.
        /// </summary>
        internal enum BitRateNtcanMode : ushort
        {
            Disabled = 0,
            IxnedexCiaTable = 1,
            BtrCtrl = 2,
            BtrCanonical = 3,
            Numerical = 4,
            Autobaud = 5
        };

        public CanBitRateX()
        {
            this.baudX = new SafeNativeMethods.NTCAN_BAUDRATE_X();
        }

        /// <summary>
        /// Each of these constructors forwards to the matching two-rate Initialize, so each sets
        /// CanFdMode.
        /// </summary>
        public CanBitRateX(CanBitRateTable nominal, CanBitRateTable data, 
                           CanBitRateFlags flags = CanBitRateFlags.None)
        {
            this.Initialize(nominal, data, flags);
        } // CanBitRateX()

        public CanBitRateX(Int32 nominal, Int32 data, CanBitRateFlags flags = CanBitRateFlags.None)
        {
            this.Initialize(nominal, data, flags);
        } // CanBitRateX()

        [System.CLSCompliant(false)]
        public CanBitRateX(CanBtrCanonical nominal, CanBtrCanonical data, 
                           CanBitRateFlags flags = CanBitRateFlags.None)
        {
            this.Initialize(nominal, data, flags);
        } // CanBitRateX()

        public CanBitRateMode BitRateMode
        {
            get
            {
                // Unknown mode numbers, including Autobaud, are reported as IxnedexCiaTable.
                switch (this.baudX.mode)
                {
                    case (ushort) BitRateNtcanMode.Disabled:
                        return CanBitRateMode.None;
                    case (ushort) BitRateNtcanMode.IxnedexCiaTable:
                        return CanBitRateMode.IxnedexCiaTable;
                    case (ushort) BitRateNtcanMode.BtrCtrl:
                        return CanBitRateMode.DirectBtr;
                    case (ushort) BitRateNtcanMode.BtrCanonical:
                        return CanBitRateMode.CanonicalBtr;
                    case (ushort) BitRateNtcanMode.Numerical:
                        return CanBitRateMode.NumericalValue;
                    default:
                        return CanBitRateMode.IxnedexCiaTable;
                }
            }
        } // BitRateMode

        public CanControllerMode OperationMode
        {
            get
            {
                // Disabled and Autobaud come from the mode, while listen-only is read from the
                // flags, so it can combine with any rate form.
                if ((ushort) BitRateNtcanMode.Disabled == this.baudX.mode)
                {
                    return CanControllerMode.Disconnected;
                }
                else if ((ushort) BitRateNtcanMode.Autobaud == this.baudX.mode)
                {
                    return CanControllerMode.AutoBaudrate;
                }
                else if ((this.baudX.flags & (ushort) CanBitRateFlags.ListenOnlyMode) != 0)
                {
                    return CanControllerMode.ListenOnly;
                }
                else
                {
                    return CanControllerMode.Connected;
                }
            } // get
        } // OperationMode

        public void Initialize(CanBitRateTable nominal, CanBitRateFlags flags = CanBitRateFlags.None)
        {
            this.baudX.mode = (ushort) BitRateNtcanMode.IxnedexCiaTable;
            // A single table rate clears the data index so no earlier data-phase entry stays
            // behind.
            this.baudX.flags = (ushort) (flags & BitRateFlagMask);
            this.baudX.arb.idx = (uint) nominal;
            this.baudX.data.idx = 0;
        } // Initialize()

        public void Initialize(CanBitRateTable nominal, CanBitRateTable data, 
                               CanBitRateFlags flags = CanBitRateFlags.None)
        {
            this.baudX.mode = (ushort) BitRateNtcanMode.IxnedexCiaTable;
            // CanFdMode is added after masking, e.g. ListenOnlyMode with two table rates stores
            // ListenOnlyMode | CanFdMode.
            this.baudX.flags = (ushort) (CanBitRateFlags.CanFdMode | (flags & BitRateFlagMask));
            this.baudX.arb.idx = (uint) nominal;
            this.baudX.data.idx = (uint) data;
        } // Initialize()

        public void Initialize(Int32 nominal, CanBitRateFlags flags = CanBitRateFlags.None)
        {
            // A zero or negative rate is not stored; baudX is replaced by a freshly constructed
            // value instead, dropping any earlier mode and flags.
            if (nominal <= 0)
            {
                this.baudX = new SafeNativeMethods.NTCAN_BAUDRATE_X();
                return;
            }
            this.baudX.mode = (ushort) BitRateNtcanMode.Numerical;
            this.baudX.flags = (ushort) (flags & BitRateFlagMask);
            this.baudX.arb.rate = (uint) nominal;
            this.baudX.data.rate = 0;
        } // Initialize()

        public void Initialize(Int32 nominal, Int32 data, CanBitRateFlags flags = CanBitRateFlags.None)
        {
            // Both rates must be positive; if either is not, the same reset as the single-rate
            // overload applies and none of the arguments are kept.
            if (nominal <= 0 || data <= 0)
            {
                this.baudX = new SafeNativeMethods.NTCAN_BAUDRATE_X();
                return;
            }
            this.baudX.mode = (ushort) BitRateNtcanMode.Numerical;
            this.baudX.flags = (ushort) (CanBitRateFlags.CanFdMode | (flags & BitRateFlagMask));
            this.baudX.arb.rate = (uint) nominal;
            this.baudX.data.rate = (uint) data;
        } // Initialize()

        [System.CLSCompliant(false)]
        public void Initialize(CanBtrCanonical nominal, CanBitRateFlags flags = CanBitRateFlags.None)
        {
            this.baudX.mode = (ushort) BitRateNtcanMode.BtrCanonical;
            this.baudX.flags = (ushort) (flags & BitRateFlagMask);
            this.baudX.arb.btr_canonical = nominal;
            // The data part gets a default canonical set, so its four parameters are zero.
            this.baudX.data.btr_canonical = new CanBtrCanonical();
        } // Initialize()

        [System.CLSCompliant(false)]
        public void Initialize(CanBtrCanonical nominal, CanBtrCanonical data, 
                               CanBitRateFlags flags = CanBitRateFlags.None)
        {
            // Flags are stored first and CanFdMode is ORed in afterwards; the result matches the
            // other two-rate overloads.
            this.baudX.flags = (ushort) (flags & BitRateFlagMask);
            this.baudX.mode = (ushort) BitRateNtcanMode.BtrCanonical;
            this.baudX.flags |= (ushort) CanBitRateFlags.CanFdMode;
            this.baudX.arb.btr_canonical = nominal;
            this.baudX.data.btr_canonical = data;
        } // Initialize()

        [System.CLSCompliant(false)]
        public void InitializeController(UInt32 nominal, CanBitRateFlags flags = CanBitRateFlags.None)
        {
            // The controller value is stored as the full uint, unlike CanBitRateRegister, which
            // keeps only 28 bits.
            this.baudX.mode = (ushort) BitRateNtcanMode.BtrCtrl;
            this.baudX.flags = (ushort) (flags & BitRateFlagMask);
            this.baudX.arb.btr_ctrl = nominal;
            this.baudX.data.btr_ctrl = 0; 
        } // InitializeController()

        [System.CLSCompliant(false)]
        public void InitializeController(UInt32 nominal, UInt32 data, CanBitRateFlags flags = CanBitRateFlags.None)
        {
            this.baudX.mode = (ushort) BitRateNtcanMode.BtrCtrl;
            this.baudX.flags = (ushort) (CanBitRateFlags.CanFdMode | (flags & BitRateFlagMask));
            this.baudX.arb.btr_ctrl = nominal;
            this.baudX.data.btr_ctrl = data; 
        } // InitializeController()
    } // class CanBitRateX
} // namespace Ixnedex.IO.Ntcan
