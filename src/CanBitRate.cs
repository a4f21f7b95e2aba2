/*
 * Packs a CAN bit rate and the controller's operating state into one 32-bit native value,
 * baudNative, which every constructor and property reads or rewrites. Flag bits in the top of the
 * value decide how the low bits are read: a table index in the low byte, a raw timing register
 * value, or a numeric rate in the low 24 bits, while bit 0x40000000 marks listen-only operation.
 * Two whole values, 0x7fffffff and 0x7ffffffe, stand for disconnected and auto-baud, and the
 * getters test them before any flag bit. The three rate setters keep only the listen-only bit of
 * the previous value before storing the new rate.
 */
using System;

namespace Ixnedex.IO.Ntcan
{
    public class CanBitRate
    {
        const UInt32 UserBaudrate = 0x80000000;
        const UInt32 NumericalBaudrate = 0x20000000;
        /// <summary>
        /// Native encoding shared by all members; 0x7fffffff is the disconnected default that the
        /// parameterless and table constructors fall back to.
        /// </summary>
        internal UInt32 baudNative;
        /// <summary>
        /// Compared against the Baud field of native bit-rate details to decide whether data-phase
        /// values are present.
        /// </summary>
        internal const UInt32 CanFdBitrate = 0x00fffffd;

        public CanBitRate()
        {
            this.baudNative = 0x7fffffff;
        } // CanBitRate()

        /// <summary>
        /// Values outside the enum, and None, fall back to the disconnected value; a defined entry
        /// is stored unchanged, so BitRateValue later reads it back from the low byte.
        /// </summary>
        public CanBitRate(CanBitRateTable bitRateValue)
        {
            if ((!Enum.IsDefined(typeof(CanBitRateTable), bitRateValue)) 
                || (CanBitRateTable.None == bitRateValue)) 
            {
                this.baudNative = 0x7fffffff;
            }
            else
            {
                this.baudNative = (UInt32) bitRateValue;
            }
        } // CanBitRate()

        public CanBitRate(CanBitRateRegister bitRateRegister)
        {
            if (bitRateRegister != null)
            {
                // The register value goes below the UserBaudrate flag; a null register skips this,
                // so baudNative keeps the field's default of zero.
                this.baudNative = (UInt32)(CanBitRate.UserBaudrate | bitRateRegister.Btr);
            }
        } // CanBitRate(CanBitRateRegister bitRateRegister

        public CanBitRateMode BitRateMode
        {
            get
            {
                // The disconnected value is tested first because 0x7fffffff also has both flag
                // bits set; UserBaudrate is checked before NumericalBaudrate, so it wins when both
                // are present.
                if (this.baudNative == 0x7fffffff)
                {
                    return CanBitRateMode.None;
                }
                else if ((this.baudNative & CanBitRate.UserBaudrate) != 0)
                {
                    return CanBitRateMode.DirectBtr;
                }
                else if ((this.baudNative & CanBitRate.NumericalBaudrate) != 0)
                {
                    return CanBitRateMode.NumericalValue;
                }
                else
                {
                    return CanBitRateMode.IxnedexCiaTable;
                }
            }
        } // BitRateMode

        public CanControllerMode OperationMode
        {
            get
            {
                // Both whole special values come first since each includes bit 0x40000000 and
                // would otherwise read as listen-only.
                if (0x7fffffff == this.baudNative)
                {
                    return CanControllerMode.Disconnected;
                }
                else if (0x7ffffffe == this.baudNative)
                {
                    return CanControllerMode.AutoBaudrate;
                }
                else if ((this.baudNative & 0x40000000) != 0)
                {
                    return CanControllerMode.ListenOnly;
                }
                else
                {
                    return CanControllerMode.Connected;
                }
            }

            set
            {
                if (!Enum.IsDefined(typeof(CanControllerMode),value)) 
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                if (CanControllerMode.Disconnected == value)
                {
                    this.baudNative = 0x7fffffff;
                }
                else if (CanControllerMode.AutoBaudrate == value)
                {
                    this.baudNative = 0x7ffffffe;
                }
                else if (CanControllerMode.ListenOnly == value)
                {
                    // ListenOnly ORs the bit over the current rate, e.g. a numeric 500000 rate
                    // stored as 0x2007A120 becomes 0x6007A120.
                    this.baudNative |= 0x40000000;
                }
                else if ((0x7fffffff != this.baudNative) && (0x7ffffffe != this.baudNative))
                {
                    this.baudNative &= ~0x40000000u;
                }
            } // set
        } // OperationMode

        public CanBitRateTable BitRateValue
        {
            get 
            {
                // Only the UserBaudrate flag is checked before the low byte is read, and a low
                // byte that is no enum entry also reads as None.
                if (((this.baudNative & CanBitRate.UserBaudrate) != 0) ||
                    (!Enum.IsDefined(typeof(CanBitRateTable), (int) (this.baudNative & 0xff))))
                {
                    return CanBitRateTable.None;
                }
                else
                {
                    return (CanBitRateTable)(this.baudNative & 0xff);
                }
            }

            set
            {
                if (value != CanBitRateTable.None)
                {
                    // From the disconnected value the code starts at zero, because 0x7fffffff
                    // would otherwise leave its listen-only and flag bits set; from any other
                    // value only the listen-only bit survives.
                    if (this.baudNative == 0x7fffffff)
                    {   // default was used
                        this.baudNative = 0;
                    }
                    else
                    {
                        this.baudNative &= 0x40000000;
                    }                
                    this.baudNative |= (UInt32)value;
                }
            } // set
        } // BitRateValue

        public CanBitRateRegister BitRateRegister 
        {
            get 
            {
                CanBitRateRegister bitRateRegister = new CanBitRateRegister();

                if ((this.baudNative & CanBitRate.UserBaudrate) != 0)
                {
                    // Only the low 28 bits are copied; any other rate form returns a register with
                    // its default value of zero.
                    bitRateRegister.Btr = (int) this.baudNative & 0x0fffffff;
                }
                return bitRateRegister;
            }

            set
            {
                if (value != null)
                {
                    if (this.baudNative == 0x7fffffff)
                    {   // default was used
                        this.baudNative = 0;
                    }
                    else
                    {
                        this.baudNative &= 0x40000000;
                    }                
                    // UserBaudrate is joined with the register value, e.g. Btr 0x001C over a
                    // connected rate gives 0x8000001C.
                    this.baudNative |= (UInt32) (CanBitRate.UserBaudrate | value.Btr);
                }
                else
                {
                    throw new ArgumentNullException("value");
                }
            } // set
        } // BitRateRegister

        public int BitRateNumeric 
        {
            get 
            {
                if ((this.baudNative & CanBitRate.NumericalBaudrate) != 0)
                {
                    // The rate sits in the low 24 bits, so the listen-only and numeric flags are
                    // masked off; other rate forms report 0.
                    return (int)(this.baudNative & 0x00ffffff);
                }
                else
                {
                    return 0;
                }
            }

            set
            {
                // Only rates from 1 to 1000000 are accepted; other values throw
                // ArgumentNullException.
                if ((value > 0) && (value <= 1000000))
                {
                    if (this.baudNative == 0x7fffffff)
                    {   // default was used
                        this.baudNative = 0;
                    }
                    else
                    {
                        this.baudNative &= 0x40000000;
                    }                
                    // Example: 500000 over a connected table rate gives 0x20000000 | 0x7A120 =
                    // 0x2007A120; if listen-only was set it becomes 0x6007A120.
                    this.baudNative |= (UInt32) (CanBitRate.NumericalBaudrate | (value & 0x00ffffff));
                }
                else
                {
                    throw new ArgumentNullException("value");
                }
            } // set
        } // BitRateNumeric
    } // class CanBitRate
} // namespace Ixnedex.IO.Ntcan
