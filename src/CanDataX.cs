/*
 * Holds up to 64 data bytes of a CAN FD message in one 64-byte struct whose fixed buffers of
 * bytes, ushorts, uints and ulongs overlay the same memory. Init fills it from boxed numbers or
 * array elements starting at a byte offset, using the serialising helpers of CanData. The
 * signed-array conversions marshal the whole struct to unmanaged memory and copy it back out, and
 * each unsigned conversion builds on its signed counterpart with a byte-level block copy. The
 * indexer and ToString overloads work on the byte view.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Globalization;

namespace Ixnedex.IO.Ntcan
{
    /// <summary>
    /// flexible data rate CAN message data
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size=64)]
    unsafe struct CanDataX : IFormattable
    {
        /// <summary>
        /// CAN-FD Buffer with 64 bytes (maximum length)
        /// </summary>
        [FieldOffset(0)] private fixed byte byteArray[BufferSize];

        /// <summary>
        /// CAN-FD Buffer with 32 unsigned shorts (maximum length)
        /// </summary>
        [FieldOffset(0)] private fixed ushort ushortArray[BufferSize/2];

        /// <summary>
        /// CAN-FD Buffer with 16 unsigned integers (maximum length)
        /// </summary>
        [FieldOffset(0)] private fixed uint uintArray[BufferSize/4];

        /// <summary>
        /// CAN-FD Buffer with 8 unsigned long integers (maximum length)
        /// </summary>
        [FieldOffset(0)] private fixed ulong ulongArray[BufferSize/8];

        /// <summary>
        /// All four fixed buffers are sized from this constant, so each spans exactly the 64 bytes
        /// set by the StructLayout Size.
        /// </summary>
        private const int BufferSize = 64; // FD+ datagram

        /// <summary>
        /// Goes through the Byte[] conversion and copies all 64 bytes, 8 * sizeof(ulong), keeping
        /// each bit pattern, e.g. 0xFF becomes -1.
        /// </summary>
        public static implicit operator SByte[] (CanDataX data)
        {
            int len = 8*sizeof(ulong);
            Byte[] bytes = (Byte[]) data;
            SByte[] array = new SByte[bytes.Length];
            Buffer.BlockCopy(bytes, 0, array, 0, len);
            return array;
        } // operator SByte[]

        public static implicit operator Byte[] (CanDataX data)
        {
            // The struct is marshalled to unmanaged memory and read back as bytes; the unmanaged
            // block is released before the array is returned.
            Byte[] array = new Byte[BufferSize];
            IntPtr memory = Marshal.AllocHGlobal(BufferSize);
            Marshal.StructureToPtr(data, memory, true);
            Marshal.Copy(memory, array, 0, BufferSize);
            Marshal.FreeHGlobal(memory);
            return array;
        } // operator Byte[]

        public static implicit operator Int16[] (CanDataX data)
        {
            Int16[] array = new Int16[BufferSize/2];
            IntPtr memory = Marshal.AllocHGlobal(BufferSize);
            Marshal.StructureToPtr(data, memory, true);
            // Marshal.Copy counts elements, so 32 Int16 values cover the 64 bytes.
            Marshal.Copy(memory, array, 0, array.Length);
            Marshal.FreeHGlobal(memory);
            return array;
        } // operator Int16[]

        public static implicit operator UInt16[] (CanDataX data)
        {
            int len = 8*sizeof(ulong);
            // Length is the buffer size in bytes, which BlockCopy takes as the byte count.
            Int16[] bytes = (Int16[]) data;
            UInt16[] array = new UInt16[bytes.Length];
            Buffer.BlockCopy(bytes, 0, array, 0, len);
            return array;
        } // operator UInt16[]

        public static implicit operator Int32[] (CanDataX data)
        {
            Int32[] array = new Int32[BufferSize/4];
            IntPtr memory = Marshal.AllocHGlobal(BufferSize);
            Marshal.StructureToPtr(data, memory, true);
            Marshal.Copy(memory, array, 0, array.Length);
            Marshal.FreeHGlobal(memory);
            return array;
        } // operator Int32[]

        /// <summary>
        /// As in the UInt16 form, the signed array is copied bytewise, 64 bytes, into the unsigned
        /// one.
        /// </summary>
        public static implicit operator UInt32[] (CanDataX data)
        {
            int len = 8*sizeof(ulong);
            Int32[] bytes = (Int32[]) data;
            UInt32[] array = new UInt32[bytes.Length];
            Buffer.BlockCopy(bytes, 0, array, 0, len);
            return array;
        } // operator UInt32[]

        public static implicit operator Int64[] (CanDataX data)
        {
            // Eight Int64 values cover the buffer; the UInt64 conversion below builds on this one.
            Int64[] array = new Int64[BufferSize/8];
            IntPtr memory = Marshal.AllocHGlobal(BufferSize);
            Marshal.StructureToPtr(data, memory, true);
            Marshal.Copy(memory, array, 0, array.Length);
            Marshal.FreeHGlobal(memory);
            return array;
        } // operator Int64[]

        public static implicit operator UInt64[] (CanDataX data)
        {
            int len = 8*sizeof(ulong);
            Int64[] bytes = (Int64[]) data;
            UInt64[] array = new UInt64[bytes.Length];
            Buffer.BlockCopy(bytes, 0, array, 0, len);
            return array;
        } // operator UInt64[]

        public Byte this[int index]
        {
            get
            {
                // The range is checked here because indexing a fixed buffer is not itself
                // bounds-checked.
                if ((index < 0) || (index >= BufferSize))
                    throw new ArgumentOutOfRangeException("index");
                return this.byteArray[index];
            }

            set
            {
                if ((index < 0) || (index >= BufferSize))
                    throw new ArgumentOutOfRangeException("index");
                this.byteArray[index] = value;
            }
        } // this[]

        /// <summary>
        /// offset is where the values start in the struct; the returned count is the number of
        /// bytes written from there, not offset plus that count.
        /// </summary>
        internal unsafe Byte Init(int offset, params Object[] list)
        {
            int dlen;
            int len = 0;

            // Eight spare bytes: the capacity check follows each write, so the last value may run
            // up to eight bytes past 64 in the scratch before the throw.
            Byte* pBuffer = stackalloc Byte[BufferSize+sizeof(UInt64)];
            for (int i = 0; i < list.Length; i++)
            {
                dlen = CanData.ConvertToBuffer(pBuffer, list[i]);
                pBuffer += dlen;
                len += dlen;
                // Example: offset 60 with two UInt32 values; after the first, 60 + 4 = 64 passes,
                // after the second 68 exceeds the buffer and throws, leaving the struct untouched.
                if (offset+len > (BufferSize))
                    throw new ArgumentException("Capacity of CanDataX exceeded.");
            }

            fixed (Byte* pd = this.byteArray)
            {
                // Copies the serialised bytes into the byte view at offset; bytes outside that
                // range keep their contents.
                CanData.CopyToBuffer(pBuffer-len, pd+offset, len);
            }
            return (Byte)len;
        } // Init ()

        internal unsafe Byte Init(int offset, Array array)
        {
            int dlen;
            int len = 0;

            Byte* pBuffer = stackalloc Byte[BufferSize+sizeof(UInt64)];
            if (!array.GetType().IsArray)
                throw new ArgumentException("No array type.", array.ToString());

            for (int i = 0; i < array.Length; i++)
            {
                // GetValue boxes each element, so a UInt16 array of 32 fills all 64 bytes from
                // offset 0.
                dlen = CanData.ConvertToBuffer(pBuffer, array.GetValue(i));
                pBuffer += dlen;
                len += dlen;
                if (offset+len > (BufferSize))
                    throw new ArgumentException("Capacity of CanDataX exceeded.");
            }

            fixed (Byte* pd = this.byteArray)
            {
                CanData.CopyToBuffer(pBuffer-len, pd+offset, len);
            }
            return (Byte)len;
        } // Init (Array array)

        public override String ToString()
        {
            // Room for 64 pairs and 63 spaces, 191 characters in all.
            StringBuilder strBuild = new StringBuilder(3*BufferSize);
            int i = 0;
            while(i < BufferSize)
            {
                // Bytes are listed from the first upward, each as two upper case hex digits.
                strBuild.Append(this.byteArray[i].ToString("X2"));
                if (i != BufferSize -1) strBuild.Append(" ");
                i++;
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
            int nElem;
            char oneChar;

            // The first letter selects the format and the digits after it limit the count,
            // e.g. "x12" prints twelve lower case bytes.
            nElem = ((1 < format.Length) ? Math.Min(BufferSize, Convert.ToInt32(format.Substring(1), CultureInfo.InvariantCulture))
                                         : BufferSize);
            // Non-numeric text after the first letter makes Convert.ToInt32 throw FormatException;
            // a zero or negative count prints an empty string.
            switch (format.ToUpper(CultureInfo.InvariantCulture)[0])
            {
                case 'A': // ASCII charcters
                    strBuild = new StringBuilder(BufferSize);
                    for (int i = 0; i < nElem; i++)
                    {
                        // Each byte becomes the character with the same code, and anything that is
                        // not a letter or digit prints as a dot.
                        oneChar = Convert.ToChar(this.byteArray[i]);
                        strBuild.Append(Char.IsLetterOrDigit(oneChar) ? oneChar.ToString() : ".");
                    }
                    return strBuild.ToString();

                case 'X':
                {
                    strBuild = new StringBuilder(3*BufferSize);
                    int i = 0;
                    while(i < nElem)
                    {
                        // Upper or lower case follows format[0] as given; the width of 2 pads
                        // single-digit values with a space.
                        if ('X' == format[0])
                        {
                            strBuild.AppendFormat(formatProvider, "{0,2:X}", this.byteArray[i]);
                        }
                        else
                        {
                            strBuild.AppendFormat(formatProvider, "{0,2:x}", this.byteArray[i]);
                        }

                        if (i != nElem - 1) strBuild.Append(" ");
                        i++;
                    }
                    return strBuild.ToString();
                }
                default:
                    // Unknown letters fall back to the full upper-case listing of all 64 bytes.
                    return ToString();
            }
        }
    } // struct CanDataX
} // namespace Ixnedex.IO.Ntcan
