/*
 * Holds the eight data bytes of a classical CAN message in an explicit layout where byte, 16-bit,
 * 32-bit and 64-bit fields overlay the same memory. Callers fill it through Init, which serialises
 * boxed numbers or array elements one after another via ConvertToBuffer into a stack scratch
 * buffer and then copies them into the struct with CopyToBuffer; CanDataX reuses both helpers. The
 * conversion operators copy the overlaid fields out into new arrays, and the ToString overloads
 * print the bytes as hex or as printable characters.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Globalization;

namespace Ixnedex.IO.Ntcan
{
    /// <summary>
    /// Classical CAN message data
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    struct CanData : IFormattable
    {
        /// <summary>
        /// The fields of each width share the same eight bytes, so writing b0 to b7 also changes s0
        /// to s3, i0, i1 and l0; which byte lands in the low half of a wider field follows the
        /// machine's byte order.
        /// </summary>
        [FieldOffset(0)] byte b0;
        [FieldOffset(1)] byte b1;
        [FieldOffset(2)] byte b2;
        [FieldOffset(3)] byte b3;
        [FieldOffset(4)] byte b4;
        [FieldOffset(5)] byte b5;
        [FieldOffset(6)] byte b6;
        [FieldOffset(7)] byte b7;
        [FieldOffset(0)] internal UInt16 s0;
        [FieldOffset(2)] internal UInt16 s1;
        [FieldOffset(4)] internal UInt16 s2;
        [FieldOffset(6)] internal UInt16 s3;
        [FieldOffset(0)] internal UInt32 i0;
        [FieldOffset(4)] internal UInt32 i1;
        [FieldOffset(0)] internal UInt64 l0;

        public static implicit operator Byte[] (CanData data)
        {
            Byte[] array = new Byte[] {data.b0, data.b1, data.b2, data.b3,
                                        data.b4, data.b5, data.b6, data.b7};
            return array;
        } // operator Byte[]

        /// <summary>
        /// The casts reinterpret each 16-bit value as signed without a range check, e.g. s0 of
        /// 0xFFFF becomes -1.
        /// </summary>
        public static implicit operator Int16[] (CanData data)
        {
            Int16[] array = new Int16[] {(Int16)data.s0, (Int16)data.s1,
                                         (Int16)data.s2, (Int16)data.s3};
            return array;
        } // operator Int16[]

        public static implicit operator UInt16[] (CanData data)
        {
            UInt16[] array = new UInt16[] {data.s0, data.s1, data.s2, data.s3};
            return array;
        } // operator UInt16[]

        public static implicit operator Int32[] (CanData data)
        {
            Int32[] array = new Int32[] {(Int32)data.i0, (Int32)data.i1};
            return array;
        } // operator Int32[]

        public static implicit operator UInt32[] (CanData data)
        {
            UInt32[] array = new UInt32[] {data.i0, data.i1};
            return array;
        } // operator UInt32[]

        /// <summary>
        /// Returns all eight bytes as one value; on a little-endian machine b0 is its least
        /// significant byte.
        /// </summary>
        public static implicit operator UInt64(CanData data)
        {
            return data.l0;
        } // operator UInt64

        public Byte this[int index] 
        {
            get
            {
                switch (index)
                {
                    case 0: return this.b0;
                    case 1: return this.b1;
                    case 2: return this.b2;
                    case 3: return this.b3;
                    case 4: return this.b4;
                    case 5: return this.b5;
                    case 6: return this.b6;
                    case 7: return this.b7;
                    default:
                        throw new ArgumentOutOfRangeException("index");
                }
            }

            set
            {
                switch (index)
                {
                    case 0: this.b0 = value; break;
                    case 1: this.b1 = value; break;
                    case 2: this.b2 = value; break;
                    case 3: this.b3 = value; break;
                    case 4: this.b4 = value; break;
                    case 5: this.b5 = value; break;
                    case 6: this.b6 = value; break;
                    case 7: this.b7 = value; break;
                    default:
                        throw new ArgumentOutOfRangeException("index");
                }
            }
        } // this[]

        /// <summary>
        /// Copies nbytes one at a time from the start upward; each pointer must cover that many
        /// bytes.
        /// </summary>
        internal static unsafe void CopyToBuffer(byte* pSrc, byte* pDst, int nbytes)
        {
            int i;
            for (i = 0; i < nbytes; i++)
                *pDst++ = *pSrc++;
        } // CopyToBuffer ()

        /// <summary>
        /// Writes the raw bytes of one boxed number at pBuf and returns how many were written, from
        /// 1 to 8; the caller advances its pointer by that count.
        /// </summary>
        internal static unsafe int ConvertToBuffer(Byte* pBuf, Object data)
        {
            int nlen;

            switch (Type.GetTypeCode(data.GetType()))
            {
                case TypeCode.Byte:
                    nlen = sizeof(Byte);
                    *pBuf = (Byte)data;
                    break;

                case TypeCode.SByte:
                    nlen = sizeof(SByte);
                    *(SByte*)pBuf = (SByte)data;
                    break;

                case TypeCode.Int16:
                    nlen = sizeof(Int16);
                    *(Int16*)pBuf = (Int16)data;
                    break;

                case TypeCode.UInt16:
                    nlen = sizeof(UInt16);
                    *(UInt16*)pBuf = (UInt16)data;
                    break;

                case TypeCode.Int32:
                    nlen = sizeof(Int32);
                    *(Int32*)pBuf = (Int32)data;
                    break;

                // Unsigned values are written through the signed type of the same size, which
                // keeps the bit pattern, e.g. 0xFFFFFFFF is stored as -1.
                case TypeCode.UInt32:
                    nlen = sizeof(UInt32);
                    *(Int32*)pBuf = (Int32)(UInt32)data;
                    break;

                case TypeCode.Int64:
                    nlen = sizeof(Int64);
                    *(Int64*)pBuf = (Int64)data;
                    break;

                case TypeCode.UInt64:
                    nlen = sizeof(UInt64);
                    *(Int64*)pBuf = (Int64)(UInt64)data;
                    break;

                case TypeCode.Single:
                    nlen = sizeof(Single);
                    *(Single*)pBuf = (Single)data;
                    break;

                case TypeCode.Double:
                    nlen = sizeof(Double);
                    *(Double*)pBuf = (Double)data;
                    break;

                // Boolean, Char, Decimal, String and every other type code not listed above end
                // here and throw.
                default:
                    throw new ArgumentException("Data type unsupported for initialization of CanData.",
                                                data.ToString());
            }
            return nlen;
        } // ConvertToBuffer ()

        /// <summary>
        /// Returns the number of bytes used; bytes past that count keep their previous contents.
        /// </summary>
        internal unsafe Byte Init(params Object[] data)
        {
            int dlen;
            int len = 0;

            // Twice the capacity because the size check runs after each write: a value of up to
            // eight bytes may start at offset 8 before the overflow is seen and still stays inside
            // the scratch.
            Byte* pBuffer = stackalloc Byte[2*sizeof(UInt64)];
            for (int i = 0; i < data.Length; i++)
            {
                dlen = ConvertToBuffer(pBuffer, data[i]);
                len += dlen;
                // Example: (ushort)1 and (uint)2 take 2 + 4 = 6 bytes; adding an Int64 would reach
                // 14 and throw before anything reaches the struct.
                if (len > sizeof(UInt64))
                    throw new ArgumentException("Capacity of CanData exceeded.");
                pBuffer += dlen;
            }

            // pBuffer has moved past the written values, so pBuffer - len is the start of the
            // scratch; b0 is the first of the eight overlaid bytes.
            fixed (Byte* pd = &this.b0)
            {
                CopyToBuffer(pBuffer-len, pd, len);
            }
            return (Byte)len;
        } // Init ()

        internal unsafe Byte Init(Array array)
        {
            int dlen;
            int len = 0;

            Byte* pBuffer = stackalloc Byte[2*sizeof(UInt64)];
            if (!array.GetType().IsArray)
                throw new ArgumentException("No array type.", array.ToString());

            for (int i = 0; i < array.Length; i++)
            {
                // GetValue boxes each element, so the element type sets the width through
                // ConvertToBuffer, e.g. an Int16 array of 4 fills all eight bytes.
                dlen = ConvertToBuffer(pBuffer, array.GetValue(i));
                len += dlen;
                if (len > sizeof(UInt64))
                    throw new ArgumentException("Capacity of CanData exceeded.");
                pBuffer += dlen;
            }

            fixed (Byte* pd = &this.b0)
            {
                CopyToBuffer(pBuffer-len, pd, len);
            }
            return (Byte)len;
        } // Init (Array array)

        public override String ToString()
        {
            StringBuilder strBuild = new StringBuilder(32);
            // Shifting l0 right byte by byte means that on a little-endian machine the order is b0
            // to b7: eight two-digit hex pairs with single spaces, 23 characters.
            UInt64 data = this.l0;
            int i = 0;
            while(i < sizeof(UInt64))
            {
                strBuild.Append(((byte)(data & 0xff)).ToString("X2"));
                if (i != sizeof(UInt64) -1) strBuild.Append(" ");
                i++;
                data >>= 8;
            }                
            return strBuild.ToString();
        }

        public String ToString(String format, IFormatProvider formatProvider)
        {
            if (format == null)
            {
                return ToString();
            }

            StringBuilder strBuild;
            UInt64 data;
            int nElem;
            char oneChar;

            // Only the first letter is compared without regard to case; a second character is read
            // as a one-digit element count, and any longer format uses all eight bytes.
            switch (format.ToUpper(CultureInfo.InvariantCulture)[0])
            {
                case 'A': // ASCII charcters
                    strBuild = new StringBuilder(32);
                    data = this.l0;
                    // Example: "A4" prints four characters; a count above eight keeps shifting l0,
                    // which is zero by then, so the extra bytes print as dots. A non-digit second
                    // character makes Convert.ToInt32 throw FormatException.
                    nElem = ((2 == format.Length) ? Convert.ToInt32(format[1].ToString(CultureInfo.InvariantCulture)) 
                                                   : sizeof(UInt64));
                    for (int i = 0; i < nElem; i++)
                    {
                        oneChar = Convert.ToChar(data & 0xff);
                        strBuild.Append(Char.IsLetterOrDigit(oneChar) ? oneChar.ToString() : ".");
                        data >>= 8;
                    }
                    return strBuild.ToString();

                case 'X':
                {
                    strBuild = new StringBuilder(32);
                    data = this.l0;
                    nElem = ((2 == format.Length) ? Convert.ToInt32(format[1].ToString())
                                                   : sizeof(UInt64));
                    int i = 0;
                    while(i < nElem)
                    {
                        // Case comes from the format's own first character, so "X" gives
                        // upper-case and "x" lower-case hex; the width of 2 pads with a space
                        // rather than a zero, e.g. 0x0A prints as " A".
                        if ('X' == format[0])
                        {
                            strBuild.AppendFormat(formatProvider, "{0,2:X}", (byte)(data & 0xff));
                        }
                        else
                        {
                            strBuild.AppendFormat(formatProvider, "{0,2:x}", (byte)(data & 0xff));
                        }

                        if (i != nElem - 1) strBuild.Append(" ");
                        i++;
                        data >>= 8;
                    }                
                    return strBuild.ToString();
                }
                // Any other first letter falls back to the plain hex listing.
                default:
                    return ToString();
            }
        }
    } // struct CanData
} // namespace Ixnedex.IO.Ntcan
