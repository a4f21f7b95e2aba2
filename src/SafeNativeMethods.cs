/*
 * Declares the raw bindings to the native CAN library. Each extern maps to one exported C
 * function, and the nested structs mirror the native structures those functions read or fill, so
 * their field order, types and packing decide every byte offset. Several externs share one entry
 * point and give typed views of the same function: a single-message form and an array form for
 * send, write, take and read, and one wrapper per structure for canIoctl, where the command code
 * must match the struct passed. Every extern returns the library status as CanErrorCode and uses
 * the cdecl convention.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Ixnedex.IO.Ntcan
{
	/// <summary>
	/// Skips the runtime security stack walk for unmanaged calls on frameworks that enforce code
	/// access security, which lowers the cost of each call through these externs.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	internal sealed class SafeNativeMethods
	{
		/// <summary>
		/// The private constructor, together with sealed, keeps the class from being instantiated
		/// or derived; it only holds static externs and nested structs.
		/// </summary>
		private SafeNativeMethods() { }

		/// <summary>
		/// The platform loader resolves this library name on the first call to any extern, not when
		/// the class loads, so a missing library shows up at that call as DllNotFoundException.
		/// </summary>
		private const string NTCANLIB = "ntcan.dll";
		/// <summary>
		/// Cdecl makes the caller clean up the stack; it must match how the library exports its
		/// functions, or the stack is left unbalanced after each call.
		/// </summary>
		private const CallingConvention NTCAN_CALLING_CONVENTION = CallingConvention.Cdecl;

		/// <summary>
		/// Shift of the counter's byte offset (3 bits) in CSCHED.flags, above the ABS/DIS flags
		/// and the CanCounterType bits.
		/// </summary>
		internal const int CSCHED_FLAG_OFFS_OFFSET = 16;

        /// <summary>
        /// On success the library writes the opened handle through the out parameter; every other
        /// extern here except canFormatFrame takes that handle as its first argument, and canClose
        /// gives it back.
        /// </summary>
        [DllImport(NTCANLIB, EntryPoint = "canOpen", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canOpen(int net, uint mode, int txqueuesize, int rxqueuesize, int txtimeout, int rxtimeout, out IntPtr handle);

        [DllImport(NTCANLIB, EntryPoint = "canClose", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canClose(IntPtr handle);

        /// <summary>
        /// This form takes the bit rate as one 32-bit value, while canSetBaudrateX below takes the
        /// extended structure with separate arbitration and data settings plus mode and flags.
        /// </summary>
        [DllImport(NTCANLIB, EntryPoint = "canSetBaudrate", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canSetBaudrate(IntPtr handle, uint baud);

        [DllImport(NTCANLIB, EntryPoint = "canSetBaudrateX", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canSetBaudrateX(IntPtr handle, ref NTCAN_BAUDRATE_X baud);

        [DllImport(NTCANLIB, EntryPoint = "canGetBaudrate", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canGetBaudrate(IntPtr handle, out uint baud);

        [DllImport(NTCANLIB, EntryPoint = "canGetBaudrateX", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canGetBaudrateX(IntPtr handle, out NTCAN_BAUDRATE_X baud);

        [DllImport(NTCANLIB, EntryPoint = "canIdAdd", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canIdAdd(IntPtr handle, uint id);

        [DllImport(NTCANLIB, EntryPoint = "canIdDelete", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canIdDelete(IntPtr handle, uint id);

        [DllImport(NTCANLIB, EntryPoint = "canStatus", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canStatus(IntPtr handle, out CAN_IF_STATUS status);

        /// <summary>
        /// Single-message form: the struct goes by reference, so the library sees a pointer to one
        /// element; keep count at one, since only one struct of storage stands behind that pointer.
        /// </summary>
        [DllImport(NTCANLIB, EntryPoint = "canSend", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canSend(IntPtr handle, ref CanMessage cmsg, ref int count);

        /// <summary>
        /// Array form of the same entry point: the marshaller passes a pointer to the first
        /// element, [In] means element changes are not copied back, and count must not exceed the
        /// array length because the library gets only the pointer and the count.
        /// </summary>
        [DllImport(NTCANLIB, EntryPoint = "canSend", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canSend2(IntPtr handle, [In] CanMessage[] cmsgArray, [In, Out] ref int count);

        /// <summary>
        /// The last argument is a raw pointer handed through unchanged; the marshaller neither
        /// allocates nor pins anything behind it.
        /// </summary>
        [DllImport(NTCANLIB, EntryPoint = "canWrite", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canWrite(IntPtr handle, ref CanMessage cmsg, ref int count, IntPtr Overlapped);

        [DllImport(NTCANLIB, EntryPoint = "canWrite", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canWrite2(IntPtr handle, [In] CanMessage[] cmsgArray, [In, Out] ref int count, IntPtr Overlapped);

        [DllImport(NTCANLIB, EntryPoint = "canTake", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canTake(IntPtr handle, ref CanMessage cmsg, ref int count);

        /// <summary>
        /// Take fills the array, so it is marked [In, Out] to copy the elements back whenever the
        /// marshaller copies the array instead of pinning it.
        /// </summary>
        [DllImport(NTCANLIB, EntryPoint = "canTake", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canTake2(IntPtr handle, [In, Out] CanMessage[] cmsgArray, [In, Out] ref int count);

        /// <summary>
        /// The T variants use CanMessageTs instead of CanMessage; the element type must match the
        /// function, since the library writes its own layout into the buffer.
        /// </summary>
        [DllImport(NTCANLIB, EntryPoint = "canTakeT", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canTakeT(IntPtr handle, ref CanMessageTs cmsg, ref int count);

        [DllImport(NTCANLIB, EntryPoint = "canTakeT", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canTakeT2(IntPtr handle, [In, Out] CanMessageTs[] cmsgArray, [In, Out] ref int count);

        [DllImport(NTCANLIB, EntryPoint = "canRead", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canRead(IntPtr handle, ref CanMessage cmsg, ref int count, IntPtr Overlapped);

        /// <summary>
        /// [Out] on the read array skips copying the caller's element values into native memory and
        /// only copies results back; count is copied back after the call as well.
        /// </summary>
        [DllImport(NTCANLIB, EntryPoint = "canRead", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canRead2(IntPtr handle, [Out] CanMessage[] cmsgArray, [In, Out] ref int count, IntPtr Overlapped);

        [DllImport(NTCANLIB, EntryPoint = "canReadT", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canReadT(IntPtr handle, ref CanMessageTs cmsg, ref int count, IntPtr Overlapped);

        [DllImport(NTCANLIB, EntryPoint = "canReadT", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canReadT2(IntPtr handle, [Out] CanMessageTs[] cmsgArray, [In, Out] ref int count, IntPtr Overlapped);

        [DllImport(NTCANLIB, EntryPoint = "canSendT", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canSendT(IntPtr handle, ref CanMessageTs cmsg, ref int count);

        [DllImport(NTCANLIB, EntryPoint = "canSendT", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canSendT2(IntPtr handle, [In] CanMessageTs[] cmsgArray, [In, Out] ref int count);

        [DllImport(NTCANLIB, EntryPoint = "canWriteT", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canWriteT(IntPtr handle, ref CanMessageTs cmsg, ref int count, IntPtr Overlapped);

        [DllImport(NTCANLIB, EntryPoint = "canWriteT", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canWriteT2(IntPtr handle, [In] CanMessageTs[] cmsgArray, [In, Out] ref int count, IntPtr Overlapped);

        [DllImport(NTCANLIB, EntryPoint = "canSendX", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canSendX(IntPtr handle, ref CanMessageX cmsg, ref int count);

        [DllImport(NTCANLIB, EntryPoint = "canSendX", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canSendX2(IntPtr handle, [In] CanMessageX[] cmsgArray, [In, Out] ref int count);

        [DllImport(NTCANLIB, EntryPoint = "canWriteX", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canWriteX(IntPtr handle, ref CanMessageX cmsg, ref int count, IntPtr Overlapped);

        [DllImport(NTCANLIB, EntryPoint = "canWriteX", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canWriteX2(IntPtr handle, [In] CanMessageX[] cmsgArray, [In, Out] ref int count, IntPtr Overlapped);

        [DllImport(NTCANLIB, EntryPoint = "canTakeX", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canTakeX(IntPtr handle, ref CanMessageX cmsg, ref int count);

        [DllImport(NTCANLIB, EntryPoint = "canTakeX", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canTakeX2(IntPtr handle, [In, Out] CanMessageX[] cmsgArray, [In, Out] ref int count);

        [DllImport(NTCANLIB, EntryPoint = "canReadX", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canReadX(IntPtr handle, ref CanMessageX cmsg, ref int count, IntPtr Overlapped);

        [DllImport(NTCANLIB, EntryPoint = "canReadX", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canReadX2(IntPtr handle, [Out] CanMessageX[] cmsgArray, [In, Out] ref int count, IntPtr Overlapped);

        /// <summary>
        /// Untyped ioctl: pArg is whatever buffer the command expects, and its size and layout are
        /// up to the caller.
        /// </summary>
        [DllImport(NTCANLIB, EntryPoint = "canIoctl", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canIoctl(IntPtr handle, uint cmd, IntPtr pArg);

        /// <summary>
        /// Typed overloads of canIoctl each pass a pointer to one structure, so cmd must name a
        /// command whose argument has exactly that layout, or the library reads or writes the wrong
        /// number of bytes.
        /// </summary>
        [DllImport(NTCANLIB, EntryPoint = "canIoctl", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canGetBaudrateDetails(IntPtr handle, uint cmd, out CAN_BITRATE_DETAILS details);

        [DllImport(NTCANLIB, EntryPoint = "canIoctl", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canGetBusStatistic(IntPtr handle, uint cmd, out CAN_BUS_STATISTIC statistic);

        [DllImport(NTCANLIB, EntryPoint = "canIoctl", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canGetCtrlState(IntPtr handle, uint cmd, out CAN_CTRL_STATE state);

        /// <summary>
        /// Receives an 8-byte value for commands whose argument is a 64-bit integer.
        /// </summary>
        [DllImport(NTCANLIB, EntryPoint = "canIoctl", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canGetInt64(IntPtr handle, uint cmd, out long data);

        [DllImport(NTCANLIB, EntryPoint = "canIoctl", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canIoctlCmsg(IntPtr handle, uint cmd, ref CanMessage cmsg);

        /// <summary>
        /// Passed by ref rather than out, so the filled-in schedule is sent to the library and any
        /// change it makes is copied back.
        /// </summary>
        [DllImport(NTCANLIB, EntryPoint = "canIoctl", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canIoctlCsched(IntPtr handle, uint cmd, ref CSCHED csched);

        [DllImport(NTCANLIB, EntryPoint = "canIoctl", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canIoctlStateEEI(IntPtr handle, uint cmd, ref NTCAN_EEI_STATUS state);

        /// <summary>
        /// Needs no handle: it formats the given message into the out CMSG_FRAME, and eccExt is
        /// passed through as is.
        /// </summary>
        [DllImport(NTCANLIB, EntryPoint = "canFormatFrame", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canFormatFrame(ref CanMessage cmsg, out CMSG_FRAME frame, uint eccExt);

        [DllImport(NTCANLIB, EntryPoint = "canIoctl", CallingConvention = NTCAN_CALLING_CONVENTION)]
        internal static extern CanErrorCode canGetInfo(IntPtr handle, uint cmd, out NTCAN_INFO info);

        /// <summary>
        /// Explicit layout with every field at offset 0 makes this a union: the same 32-bit word is
        /// read as a table index, a numeric rate, a controller BTR value or a canonical BTR struct.
        /// Writing one field overwrites the others, and the union stores no tag, so which reading
        /// applies is chosen outside it.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        internal struct NTCAN_BAUDRATE_CFG
        {
            [FieldOffset(0)]
            internal uint idx;

            [FieldOffset(0)]
            internal uint rate;

            [FieldOffset(0)]
            internal uint btr_ctrl;

            [FieldOffset(0)]
            internal CanBtrCanonical btr_canonical;
        }

        /// <summary>
        /// Four single bytes at offsets 0 to 3 make a 4-byte struct; ssp_shift is the only signed
        /// field.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        internal struct NTCAN_TDC_CFG
        {
            [FieldOffset(0)]
            internal byte tdc_mode;

            [FieldOffset(1)]
            internal byte ssp_offset;

            [FieldOffset(2)]
            internal sbyte ssp_shift;

            [FieldOffset(3)]
            internal byte tdc_filter;
        }

        /// <summary>
        /// With no StructLayout attribute, C# sequential layout with natural alignment applies:
        /// mode at 0, flags at 2, tdc at 4, arb at 8, then data after it.
        /// </summary>
        internal struct NTCAN_BAUDRATE_X
        {
            internal ushort mode;
            internal ushort flags;
            internal NTCAN_TDC_CFG tdc;
            internal NTCAN_BAUDRATE_CFG arb;
            internal NTCAN_BAUDRATE_CFG data;
        }

        /// <summary>
        /// Pack = 1 removes all padding, so offsets follow from field sizes alone: Features at 8,
        /// TimestampFrequency at 16, BoardId at 36, LibBuildInfo at 148, SwTimestampFrequency at
        /// 216, and reserved2 ends the struct at 256 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct NTCAN_INFO
        {
            internal ushort HardwareVersion;
            internal ushort FirmwareVersion;
            internal ushort DriverVersion;
            internal ushort DllVersion;
            internal uint Features;
            internal uint SerialNo;
            internal UInt64 TimestampFrequency;
            internal uint Clock;
            internal byte ControllerType;
            internal byte BaseNet;
            internal byte NumPorts;
            internal byte TransceiverType;
            internal ushort BoardStatus;
            internal ushort FirmwareVersion2;
            /// <summary>
            /// ByValTStr stores the string inline as a fixed character array in the default ANSI
            /// charset, one byte per character; SizeConst counts the terminator, so at most 31
            /// characters come back.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            internal string BoardId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            internal string SerialString;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            internal string DriverBuildInfo;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            internal string LibBuildInfo;
            internal ushort OpenHandle;
            internal ushort reserved;
            internal UInt64 SwTimestampFrequency;
            /// <summary>
            /// ByValArray needs SizeConst to marshal inline; 32 bytes keep the native size, and on
            /// return the marshaller creates a new 32-element array.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = UnmanagedType.U1)]
            internal byte[] reserved2;
        }

        /// <summary>
        /// Packed to 1 byte: the versions fill 0 to 7, BoardStatus sits at 8, the 14-byte BoardId
        /// at 12 and BoardFeatures at 26, 28 bytes in total.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct CAN_IF_STATUS
        {
            internal ushort HardwareVersion;
            internal ushort FirmwareVersion;
            internal ushort DriverVersion;
            internal ushort DllVersion;
            internal uint BoardStatus;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            internal string BoardId;
            internal ushort BoardFeatures;
        }

        /// <summary>
        /// Default sequential layout: id at 0, flags at 4, the two 64-bit times at 8 and 16, the
        /// counters at 24 and 28, 32 bytes with no padding.
        /// </summary>
        internal struct CSCHED
        {
            internal int id;
            /// <summary>
            /// Following CSCHED_FLAG_OFFS_OFFSET, the counter's byte offset is shifted to bit 16;
            /// for example offset 2 adds 2 &lt;&lt; 16 = 0x20000, combined with a CanCounterType
            /// value such as IncrementerUInt8 (0x0100).
            /// </summary>
            internal uint flags;
            internal long time_start;
            internal long time_interval;
            internal uint count_start;
            internal uint count_stop;
        }

        /// <summary>
        /// Four bytes in all; CanControllerStatus values such as BusOff (0x00C0) fit in Status, and
        /// Type matches the byte-based CanControllerType.
        /// </summary>
        internal struct CAN_CTRL_STATE
        {
            internal byte Rec;
            internal byte Tec;
            internal byte Status;
            internal byte Type;
        }

        /// <summary>
        /// Default alignment; the single-byte fields come in runs of four, so no padding appears:
        /// Error sits at 20, RateD at 28, and the struct is 40 bytes.
        /// </summary>
        internal struct CAN_BITRATE_DETAILS
        {
            internal int Baud;

            /// <summary>
            /// The values 1 and 0 share their numbers with CanErrorCode.NotImplemented and Success,
            /// so read this field by its numeric value rather than by the enum name.
            /// </summary>
            internal CanErrorCode Validity; // values: 1: valid, 0: invalid;  errno if not supported

            internal int RateN;             // selected bitrate, numeric value

            internal int Clock;             // clock of CAN controller

            internal byte Type;             // controller type

            /* timing */
            internal byte TqPreSpN;         // # tq before sample point - 1
            internal byte TqPostSpN;        // # tq after sample point - 2
            internal byte SjwN;             // sjw - 1

            internal int Error;             // phase deviation = 1/hw_clock * Error (can be negative)

            /* flags */
            internal int Flags;
            internal int RateD;             // selected bitrate, numeric value
            internal byte TqPreSpD;         // # tq before sample point - 1
            internal byte TqPostSpD;        // # tq after sample point - 2  
            internal byte SjwD;             // sjw - 1
            internal byte Mode;             // optional controller mode settings
            internal int Reserved3;
        }

        /// <summary>
        /// Sixteen 32-bit counters follow the 64-bit Timestamp, which puts BitCount at offset 72,
        /// already 8-byte aligned, for 80 bytes in total.
        /// </summary>
        internal struct CAN_BUS_STATISTIC
		{
            internal ulong Timestamp;
            internal uint RxFrameStdData;
            internal uint RxFrameStdRtr;
            internal uint RxFrameExtData;
            internal uint RxFrameExtRtr;
            internal uint TxFrameStdData;
            internal uint TxFrameStdRtr;
            internal uint TxFrameExtData;
            internal uint TxFrameExtRtr;
            internal uint CtrlOverrun;
            internal uint FifoOverrun;
            internal uint ErrorFrames;
            internal uint RxBytes;
            internal uint TxBytes;
            internal uint AbortedFrames;
            internal uint RxFramesFd;
            internal uint TxFramesFd;
            internal ulong BitCount;
        }

        /// <summary>
        /// The fixed buffer needs unsafe code; the 29 reserved words at offset 12 bring the struct
        /// to 128 bytes, held inline and not by reference.
        /// </summary>
        internal unsafe struct NTCAN_EEI_STATUS
        {
            internal uint handle;
            internal byte status;
            internal byte unit_index;
            internal byte units_total;
            internal byte units_free;
            internal uint units_free_mask;
            internal fixed uint reserved[29];
        }

        /// <summary>
        /// Each fixed buffer stands in for a fixed-length native array; its length fixes the
        /// offset of every following field.
        /// </summary>
        internal unsafe struct NTCAN_EEI_UNIT
        {
            /// <summary>
            /// The eight single-byte mode fields fill 4 to 11 and reserved1 fills 12 to 15, so
            /// timestamp_send lands on the 8-byte boundary at 16.
            /// </summary>
            internal uint handle;
            internal byte mode_trigger;
            internal byte mode_trigger_option;
            internal byte mode_triggerarm_delay;
            internal byte mode_triggeraction_delay;
            internal byte mode_repeat;
            internal byte mode_trigger_now;
            internal byte mode_ext_trigger_option;
            internal byte mode_send_async;
            internal fixed byte reserved1[4];
            internal ulong timestamp_send;
            /// <summary>
            /// trigger_pattern and trigger_mask fill 24 to 43 and 44 to 63; trigger_ecc at 64 plus
            /// reserved2 put external_trigger_mask on a 4-byte boundary at 68.
            /// </summary>
            internal fixed byte trigger_pattern[20];
            internal fixed byte trigger_mask[20];
            internal byte trigger_ecc;
            internal fixed byte reserved2[3];
            internal uint external_trigger_mask;
            internal fixed uint reserved3[16];
            /// <summary>
            /// tx_pattern starts at 136 after the 64 bytes of reserved3, and reserved4 ends the
            /// struct at 184 bytes.
            /// </summary>
            internal fixed byte tx_pattern[20];
            internal uint tx_pattern_len;
            internal uint triggerarm_delay;
            internal uint triggeraction_delay;
            internal fixed byte reserved4[16];
        }

        /// <summary>
        /// Offsets: can_frame at 0, stuff_bits at 20, crc at 40, the single-byte positions from 42,
        /// pos_data at 48 and reserved at 61, 64 bytes in total; the fixed buffers can only be
        /// indexed in unsafe code.
        /// </summary>
        internal unsafe struct CMSG_FRAME
        {
            internal fixed byte can_frame[20];
            internal fixed byte stuff_bits[20];
            internal ushort crc;
            internal byte length;
            internal byte pos_id11;
            internal byte pos_id18;
            internal byte pos_rtr;
            internal byte pos_crtl;
            internal byte pos_dlc;
            internal fixed byte pos_data[8];
            internal byte pos_crc;
            internal byte pos_crc_del;
            internal byte pos_ack;
            internal byte pos_eof;
            internal byte pos_ifs;
            internal fixed byte reserved[3];
        }
    }
}
