using System;
using System.Runtime.InteropServices;

namespace Ixnedex.IO.Ntcan
{
	/// <summary>
	/// CanPort class.
	/// </summary>
	/// <remarks>
	/// This class implements all functions that are required to access
	/// a CAN port. It holds the netNo, the port mode (fifo or listen-only),
	/// the parameters for a protocol level data receive and -transmit timeout
	/// and the handle for the opened CAN port. Some more functions exist
	/// that actually should belong to class NTCAN (like BitRate, MessageFilter etc).
	/// </remarks>
	public class CanPort : IDisposable
	{

		

		#region define constant values

		/// <summary>
		/// -1 marks "no open port". Every open/closed check in this class compares against this
		/// value.
		/// </summary>
		private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

		/// <summary>
		/// a transmit queue with a maximum size of 2047 was requested
		/// </summary>
		public const int MaxTransmitQueueSize = 2047;

		/// <summary>
		/// a receive queue with a maximum size of 2047 was requested
		/// </summary>
		public const int MaxReceiveQueueSize = 2047;

		/// <summary>
		/// do not use receive or transmit queue
		/// </summary>
		public const int NoQueue = -1;
		#endregion


		#region private fields
		private bool disposed;

		/// <summary>
		/// CAN bus identifier
		/// </summary>
		/// <remarks>
		/// range: 0..max_netif - 1
		/// </remarks>
		private int m_netNo;

		/// <summary>
		/// Starts as the sentinel, so a new instance reports IsOpen false until Open succeeds.
		/// </summary>
		internal IntPtr handle = INVALID_HANDLE_VALUE;

		/// <summary>
		/// timeout value in ms (0..0xfffffffe or NTCAN_INFINITE) for NTCAN_SOCKETS receive operations
		/// </summary>
		private int m_rxTimeout = 5000;

		/// <summary>
		/// timeout value in ms (0..0xfffffffe or NTCAN_INFINITE) for NTCAN_SOCKETS transmit operations
		/// </summary>
		private int m_txTimeout = 1000;

		/// <summary>
		/// CAN controller operation mode (fifo or listenOnly)
		/// </summary>
		private CanPortMode m_mode;

		/// <summary>
		/// maximum number of buffered cmsg entries in the receive queue
		/// </summary>
		/// <remarks>
		/// range: 0 rx items or NTCAN_NO_QUEUE
		/// </remarks>
		private int m_rxQueueSize = 128;

		/// <summary>
		/// maximum number of buffered cmsg entries in the transmit queue
		/// </summary>
		/// <remarks>
		/// range: 0 tx items or NTCAN_NO_QUEUE
		/// </remarks>
		private int m_txQueueSize = 128;

		/// <summary>
		/// Mask for Extended mask
		/// </summary>
		private int m_ExtendedFrameFilterMask = 0;

		#endregion


		/// <summary>
		/// Maximum net number.
		/// </summary>
		public const Int32 MaxNetNo = 0xFF;

		/// <summary>
		/// Infinite timeout.
		/// </summary>
		public const Int32 InfiniteTimeout = 0;


		/// <summary>
		/// Stays 1 until Open reads the driver frequency, so the conversion methods treat a
		/// timestamp as whole seconds before the first Open.
		/// </summary>
		private long m_TimestampFrequency = 1;

		/// <summary>
		/// CanPort constructor (default mode=FifoMode,receiveTimeout=5000,transmitTimeout=1000).
		/// </summary>
		/// <param name="netNo">CAN net number.</param>
		public CanPort(Int32 netNo)
			: this(netNo, CanPortMode.FifoMode)
		{

		}

		/// <summary>
		/// Initializes a new instance of class <c>CanPort</c>.
		/// </summary>
		/// <param name="netNo">CAN net number.</param>
		/// <param name="mode">CAN controller mode.</param>
		public CanPort(Int32 netNo, CanPortMode mode)
			: this(netNo, mode, 5000, 1000)
		{

		}

		/// <summary>
		/// Initializes a new instance of class <c>CanPort</c>.
		/// </summary>
		/// <param name="netNo">CAN net number.</param>
		/// <param name="mode">CAN controller mode.</param>
		/// <param name="receiveTimeout">Receive timeout.</param>
		/// <param name="transmitTimeout">Transmit timeout.</param>
		public CanPort(Int32 netNo, CanPortMode mode, Int32 receiveTimeout, Int32 transmitTimeout)
			: this(netNo, mode, receiveTimeout, transmitTimeout, 128, 32)
		{

		}

		/// <summary>
		/// Initializes a new instance of class <c>CanPort</c>.
		/// </summary>
		/// <param name="netNo">CAN net number.</param>
		/// <param name="mode">CAN controller mode.</param>
		/// <param name="receiveTimeout">Receive timeout.</param>
		/// <param name="transmitTimeout">Transmit timeout.</param>
		/// <param name="receiveQueueSize">Receive queue size.</param>
		/// <param name="transmitQueueSize">Transmit queue size.</param>
		public CanPort(Int32 netNo, CanPortMode mode, Int32 receiveTimeout, Int32 transmitTimeout, Int32 receiveQueueSize,
			Int32 transmitQueueSize)
		{
			// Rejects any bit outside CanUtil.ValueMask<CanPortMode>(). As in the Mode setter, a
			// combination of defined flags passes here.
			if (((Int32)mode | CanUtil.ValueMask<CanPortMode>()) != CanUtil.ValueMask<CanPortMode>())
				throw new ArgumentOutOfRangeException("mode");

			this.m_netNo = netNo;
			this.m_mode = mode;
			this.m_rxTimeout = receiveTimeout;
			this.m_txTimeout = transmitTimeout;
			// Queue sizes are fixed at construction and are only consumed by canOpen. There are no
			// setters.
			this.m_rxQueueSize = receiveQueueSize;
			this.m_txQueueSize = transmitQueueSize;
		}

		#region class methods

		/// <summary>
		/// dispose this object (member of interface IDisposable)
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			// The finalizer is suppressed only after the handle has been released.
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Protected member invoked from internal and external class finalizer.
		/// </summary>
		/// <param name="disposing">Indicates if called from internal or external class finalizer.</param>
		private void Dispose(bool disposing)
		{
			// The handle is closed on both the Dispose and finalizer paths, because it is an
			// unmanaged driver handle and no managed objects are owned.
			if (!disposed)
			{
				if (INVALID_HANDLE_VALUE != handle)
				{
					// Resetting to the sentinel makes a later Close throw "already closed" and
					// makes IsOpen false.
					SafeNativeMethods.canClose(handle);
					handle = INVALID_HANDLE_VALUE;
				}
			}
			// Set even if the port was already closed with Close, so a second Dispose does
			// nothing.
			disposed = true;
		}

		/// <summary>
		/// class finalizer (necessary for implementation of IDisposable)
		/// </summary>
		~CanPort()
		{
			// Runs only if Dispose was never called, so a port dropped while open is still closed
			// by the driver.
			Dispose(false);
		}

		#endregion

		/// <summary>
		/// true if CAN port is open
		/// </summary>
		public Boolean IsOpen
		{
			// Tracks only this wrapper's handle, not whether the hardware is still present.
			get { return INVALID_HANDLE_VALUE != handle;  }
		}

		#region class properties

		/// <summary>
		/// CAN controller mode (fifo, listen only)
		/// </summary>
		public CanPortMode Mode
		{
			get
			{
				return m_mode;
			}
			set
			{
				// Same check as the constructor: any bit outside the defined flags is rejected, a
				// combination of defined flags passes.
				if (((Int32)value | CanUtil.ValueMask<CanPortMode>()) != CanUtil.ValueMask<CanPortMode>())
					throw new ArgumentOutOfRangeException("value");

				// The mode is only passed to canOpen, so changing it on an open port would have no
				// effect. It is therefore refused while open.
				if (INVALID_HANDLE_VALUE != handle)
					throw new InvalidOperationException("Mode - Port open");

				m_mode = value;
			}
		}

		/// <summary>
		/// CAN bus identifier (net number)
		/// </summary>
		/// <remarks>
		/// Range: 0..MaxNetNo - 1
		/// </remarks>
		public Int32 NetNo
		{
			get
			{
				return m_netNo;
			}
			set
			{
				// The net number is only used by Open, so it can only be changed while the port is
				// closed.
				if (INVALID_HANDLE_VALUE != handle)
				{
					throw new InvalidOperationException("netNo - Port open");
				}
				m_netNo = value;
			}
		}

		/// <summary>
		/// baudrate for CAN communication
		/// </summary>
		public CanBitRate BitRate
		{
			get
			{
				CanErrorCode err;
				UInt32 bitrate;
				// There is no open check here, so on a closed port the driver receives the -1
				// handle and its error is thrown.
				err = SafeNativeMethods.canGetBaudrate(handle, out bitrate);

				if (CanError.IsError(err))
					CanError.ThrowException(err);

				return new CanBitRate() { baudNative = bitrate };
			}
			set
			{
				CanErrorCode err = SafeNativeMethods.canSetBaudrate(handle, value.baudNative);
				if (CanError.IsError(err))
					CanError.ThrowException(err);
			}
		}

		/// <summary>
		/// baudrate (including sampling-mode and sampling-point) for CAN communication using NTCAN_BAUDRATE_X
		/// </summary>
		public CanBitRateX BitRateX
		{
			get
			{
				SafeNativeMethods.NTCAN_BAUDRATE_X baud;
				CanErrorCode err = SafeNativeMethods.canGetBaudrateX(handle, out baud);
				if (CanError.IsError(err))
					CanError.ThrowException(err);

				return new CanBitRateX() { baudX = baud };
			}
			set
			{
				CanErrorCode err = SafeNativeMethods.canSetBaudrateX(handle, ref value.baudX);
				if (CanError.IsError(err))
					CanError.ThrowException(err);
			}
		}

		/// <summary>
		/// returns a structure specifying details of the bit rate (bit time, register values)
		/// </summary>
		public CanBitRateDetails BitRateDetails
		{
			get
			{
				SafeNativeMethods.CAN_BITRATE_DETAILS bitrateDetails;
				// A failed query yields a default-constructed object instead of an exception, so
				// callers cannot tell failure from zero values.
				if (CanError.IsSuccess(SafeNativeMethods.canGetBaudrateDetails(handle, (UInt32)IoctlCmd.NTCAN_IOCTL_GET_BITRATE_DETAILS, out bitrateDetails)))
				{
					return new CanBitRateDetails(bitrateDetails);
				}
				else
					return new CanBitRateDetails();
			}
		}

		/// <summary>
		/// Obtain number of messages buffered in the receive queue.
		/// </summary>
		public Int32 MessagesToRead
		{
			get
			{
				Int32 msgCount = 0;
				InternalIoctl(IoctlCmd.NTCAN_IOCTL_GET_RX_MSG_COUNT, ref msgCount);
				return msgCount;
			}
		}

		/// <summary>
		/// receive timeout (0..max_u32 or NTCAN_INFINITE) for Read() operations
		/// </summary>
		public Int32 ReceiveTimeout
		{
			get
			{
				// While closed, the value given to the constructor is reported. Once open, the
				// driver's current value is reported.
				if (INVALID_HANDLE_VALUE == handle)
					return m_rxTimeout;

				Int32 rxTimeout = 0;
				InternalIoctl(IoctlCmd.NTCAN_IOCTL_GET_RX_TIMEOUT, ref rxTimeout);
				return rxTimeout;
			}
			set
			{
				// The setter only changes the driver and never m_rxTimeout, so an Open after Close
				// uses the constructor value again.
				if (INVALID_HANDLE_VALUE == handle)
					throw new InvalidOperationException("receiveTimeout - Port not open");

				InternalIoctl(IoctlCmd.NTCAN_IOCTL_SET_RX_TIMEOUT, ref value);
			}
		}

		/// <summary>
		/// transmit timeout (0..max_u32 or NTCAN_INFINITE) for Write() operations
		/// </summary>
		public Int32 TransmitTimeout
		{
			get
			{
				if (INVALID_HANDLE_VALUE == handle)
					return m_txTimeout;

				Int32 txTimeout = 0;
				InternalIoctl(IoctlCmd.NTCAN_IOCTL_GET_TX_TIMEOUT, ref txTimeout);
				return txTimeout;
			}
			set
			{
				// As with ReceiveTimeout, m_txTimeout is left unchanged, so reopening restores the
				// constructor value.
				if (INVALID_HANDLE_VALUE == handle)
					throw new InvalidOperationException("transmitTimeout - Port not open");

				InternalIoctl(IoctlCmd.NTCAN_IOCTL_SET_TX_TIMEOUT, ref value);
			}

		}

		/// <summary>
		/// maximum number of messages in the receive queue, or NTCAN_NO_QUEUE
		/// </summary>
		public Int32 ReceiveQueueSize
		{
			get
			{
				return m_rxQueueSize;
			}
		}

		/// <summary>
		/// maximum number of messages in the transmit queue, or NTCAN_NO_QUEUE
		/// </summary>
		public Int32 TransmitQueueSize
		{
			get
			{
				return m_txQueueSize;
			}
		}

        public Int32 TimestampedTxWindow
        {
            get
            {
                // A closed port reports 0 rather than throwing, unlike the setter.
                if (INVALID_HANDLE_VALUE == handle)
                    return 0;

                Int32 value = 0;
                InternalIoctlNoErr(IoctlCmd.NTCAN_IOCTL_GET_TX_TS_WIN, ref value);
                return value;
            }
            set
            {
                // Requires an open port because the value lives only in the driver and is not kept
                // in a field.
                if (INVALID_HANDLE_VALUE == handle)
                    throw new InvalidOperationException("TimestampedTxWindow - Port not open");

                InternalIoctlNoErr(IoctlCmd.NTCAN_IOCTL_SET_TX_TS_WIN, ref value);
            }
        }

        public Int32 TimestampedTxTimeout
        {
            get
            {
                if (INVALID_HANDLE_VALUE == handle)
                    return 0;

                Int32 value = 0;
                InternalIoctlNoErr(IoctlCmd.NTCAN_IOCTL_GET_TX_TS_TIMEOUT, ref value);
                return value;
            }
            set
            {
                if (INVALID_HANDLE_VALUE == handle)
                    throw new InvalidOperationException("TimestampedTxWindow - Port not open");

                InternalIoctlNoErr(IoctlCmd.NTCAN_IOCTL_SET_TX_TS_TIMEOUT, ref value);
            }
        }

        /// <summary>
        /// Extended data frame reception filter mask
        /// </summary>
        public Int32 ExtendedFrameFilterMask
        {
            get
            {
                return m_ExtendedFrameFilterMask;
            }
            set
            {
                // The driver call comes first, so a failing ioctl throws and the previously stored
                // mask is kept.
                InternalIoctl(IoctlCmd.NTCAN_IOCTL_SET_20B_HND_FILTER, ref value);
                // Only the low 29 bits are kept. For example, 0xFFFFFFFF (-1) is stored as
                // 0x1FFFFFFF, so the getter may not return what was set.
                m_ExtendedFrameFilterMask = value & CanMessage.NTCAN_EXT_MASK; // optimize the saved value by masking with the correct filter
            }
        }


        /// <summary>
        /// Timestamp frequency in ticks per second. This value is dependant
        ///  of the CAN device driver used for this port.
        /// </summary>
        public Int64 TimestampFrequency
		{
			get
			{
				return m_TimestampFrequency;
			}
		}

		/// <summary>
		/// Timestamp of the free running CAN device driver hardware time counter.
		///  The function only returns valid results when the CAN port has been opened
		///  with timestampMode enabled.
		/// </summary>
		public Int64 Timestamp
		{
			get
			{
				Int64 timestamp = 0;
				this.InternalIoctl(IoctlCmd.NTCAN_IOCTL_GET_TIMESTAMP, ref timestamp);
				return timestamp;
			}
		}


		/// <summary>
		/// returns bus statistic (number of error/overrun/light/heavy/bus off events, transmitted/received CAN messages.
		/// </summary>
		public CanBusStatistic BusStatistic
		{
			get
			{
				SafeNativeMethods.CAN_BUS_STATISTIC busStat;

				// As with BitRateDetails, any driver error yields an empty statistic rather than
				// throwing.
				if (CanError.IsSuccess(SafeNativeMethods.canGetBusStatistic(handle, (UInt32)IoctlCmd.NTCAN_IOCTL_GET_BUS_STATISTIC, out busStat)))
				{
					return new CanBusStatistic(busStat);
				}
				else
					return new CanBusStatistic();
			}
		}

		/// <summary>
		/// returns CAN controller state (bus off, error passive, active, warning level reaches).
		/// </summary>
		public CanControllerState ControllerState
		{
			get
			{
				SafeNativeMethods.CAN_CTRL_STATE ctrlState;

				// Driver errors yield a default state object instead of an exception.
				if (CanError.IsSuccess(SafeNativeMethods.canGetCtrlState(handle, (UInt32)IoctlCmd.NTCAN_IOCTL_GET_CTRL_STATUS, out ctrlState)))
				{
					return new CanControllerState(ctrlState);
				}
				else
					return new CanControllerState();
			}
		}
        #endregion


        #region private class methods
        private void InternalIoctl(IoctlCmd cmd)
		{
			CanErrorCode err = SafeNativeMethods.canIoctl(handle, (UInt32)cmd, IntPtr.Zero);
			if (CanError.IsError(err))
				CanError.ThrowException(err);
		}

		private void InternalIoctl(IoctlCmd cmd, ref Int32 value)
		{
			// The driver exchanges the value through an unmanaged 4-byte buffer. The value is
			// written in and read back, so GET commands return data and SET commands may echo an
			// adjusted value.
			IntPtr p=Marshal.AllocHGlobal(Marshal.SizeOf(typeof(UInt32)));
			Marshal.WriteInt32(p, value);
			CanErrorCode err = SafeNativeMethods.canIoctl(handle, (UInt32)cmd, p);
			value = Marshal.ReadInt32(p);
			// The buffer is freed before the error check, so an error result still releases it.
			Marshal.FreeHGlobal(p);
			if (CanError.IsError(err))
				CanError.ThrowException(err);
		}

        private void InternalIoctlNoErr(IoctlCmd cmd, ref Int32 value)
        {
            IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(UInt32)));
            Marshal.WriteInt32(p, value);
			// The result code is ignored. If the driver writes nothing, the value comes back as it
			// went in, which is 0 for the getters below.
			SafeNativeMethods.canIoctl(handle, (UInt32)cmd, p);
            value = Marshal.ReadInt32(p);
            Marshal.FreeHGlobal(p);
        }

        private void InternalIoctl(IoctlCmd cmd, ref Int64 value)
		{
			// Same exchange as the Int32 overload, but with an 8-byte buffer for 64-bit results
			// such as the timestamp.
			IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(UInt64)));
			Marshal.WriteInt64(p, value);
			CanErrorCode err = SafeNativeMethods.canIoctl(handle, (UInt32)cmd, p);
			value = Marshal.ReadInt64(p);
			Marshal.FreeHGlobal(p);
			if (CanError.IsError(err))
				CanError.ThrowException(err);
		}

        #endregion


        #region class methods to do the actual job

        /// <summary>
        /// close an open CAN port and frees any resources that (may) have been allocated by the CAN port (buffers, etc..).
        /// </summary>
        public void Close()
		{
			// Unlike Dispose, Close on a closed port throws, so callers that may double-close
			// should use Dispose.
			if (INVALID_HANDLE_VALUE == handle)
				throw new InvalidOperationException("CAN Port - Port already closed!");

			// The result of canClose is ignored, and the handle is marked closed regardless.
			SafeNativeMethods.canClose(handle);
			handle = INVALID_HANDLE_VALUE;
		}

		/// <summary>
		/// Adds an acceptance message id to a previously opened CAN port.
		/// </summary>
		/// <param name="msgType">CAN message type.</param>
		/// <param name="msgId">CAN message id.</param>
		public void AddToMessageFilter(CanMessageType msgType, Int32 msgId)
		{
			if (msgType == CanMessageType.ExtendedData || msgType==CanMessageType.FdExtendedData)
			{
				// Extended ids are sent with 0x20000000 OR-ed in, so 0x123 becomes 0x20000123. A
				// caller passing an id that already has the bit set gets the same value.
				msgId = CanMessage.NTCAN_EXTENDED | msgId;
			}
			else if (msgType == CanMessageType.Status)
			{
				// Status ids carry 0x40000000 instead. Any other message type is passed through
				// unchanged.
				msgId = CanMessage.NTCAN_EVENT | msgId;
			}

			CanErrorCode err = SafeNativeMethods.canIdAdd(handle, (UInt32)msgId);

			if (CanError.IsError(err))
				CanError.ThrowException(err);
		}

		/// <summary>
		/// Remove a message from the NTCAN_SOCKETS acceptance message id filter list.
		/// </summary>
		/// <param name="msgType">CAN message type.</param>
		/// <param name="msgId">CAN message id.</param>
		public void RemoveFromMessageFilter(CanMessageType msgType, Int32 msgId)
		{
			if (msgType == CanMessageType.ExtendedData || msgType==CanMessageType.FdExtendedData)
			{
				// The id must be tagged exactly as in AddToMessageFilter, or the driver would see
				// a different id from the one that was added.
				msgId = CanMessage.NTCAN_EXTENDED | msgId;
			}
			else if (msgType == CanMessageType.Status)
			{
				msgId = CanMessage.NTCAN_EVENT | msgId;
			}

			CanErrorCode err = SafeNativeMethods.canIdDelete(handle, (UInt32)msgId);

			if (CanError.IsError(err))
				CanError.ThrowException(err);
		}

		/// <summary>
		/// NTCAN_SOCKETS initialization method
		/// </summary>
		/// <remarks>
		/// Once the CAN network has been opened by calling the open()
		/// function, the NTCAN_SOCKETS ressources are initialized.
		/// When an application tries to open the same CAN network
		/// multiple times, the open() function will return a new handle,
		/// if each call specified unique receive and transmit queue handles.
		/// Creation of these queues is optional.
		/// NTCAN_SOCKETS will operate in a different way, if queues are used.
		/// When no queues are used, then the transmit() function
		/// will blocking sent CAN messages to the CAN driver
		/// and it will not return, until the CAN message has been sent
		/// or the transmit timeout occured.
		/// The receive() function will block until a new CAN message
		/// becomes available on the requested CAN bus or till timeout occurs.
		/// When the NTCAN_SOCKETS ressources have been opened in queue mode,
		/// the response is different: In queue mode, transmit calls
		/// will block, until the messages had been put into the
		/// NTCAN_SOCKETS output queue. Then transmit will return.
		/// By NTCAN_SOCKETS extern, internal queue handler tasks
		/// will share received NTCAN_SOCKETS CAN messages
		/// to send out NTCAN_SOCKETS events.
		/// </remarks>
		public void Open()
		{
			// A second Open would overwrite the existing handle without closing it, so it is
			// refused.
			if (INVALID_HANDLE_VALUE != handle)
				throw new InvalidOperationException("Open - CAN port already open!");

			// The native call writes straight into the handle field through the out parameter.
			CanErrorCode err = SafeNativeMethods.canOpen(m_netNo, (UInt32)m_mode, m_txQueueSize, m_rxQueueSize,
				m_txTimeout, m_rxTimeout, out handle);

			// The timestamp frequency is only refreshed when the open succeeds, because the
			// exception skips it.
			if (CanError.IsError(err))
				CanError.ThrowException(err);

			// Needs the handle just returned by canOpen, so it must follow the open. Open still
			// succeeds if this query fails; the frequency then keeps its previous value instead
			// of a zero or undefined one.
			long frequency;
			if (CanError.IsSuccess(SafeNativeMethods.canGetInt64(handle, (UInt32)IoctlCmd.NTCAN_IOCTL_GET_TIMESTAMP_FREQ, out frequency)))
				m_TimestampFrequency = frequency;
		}

		/// <summary>
		/// Sends a single CAN message to the CAN controller (synchronous).
		/// </summary>
		/// <param name="cmsg">Data for CANopen message.</param>
		/// <remarks>
		/// CAN writes may get blocked for variable amounts of time,
		/// if the CAN cable is disconnected, the CAN termination
		/// is missing or the layer 2 protocol does not provide
		/// an out-of-band error signalling mechanism to signal
		/// the failed transmission of CAN messages (for which
		/// the recipients return a NACK).
		/// If a write blocks, there is a good chance that the
		/// maximum number of retransmissions is infinite.
		/// In this case, it *CAN* take quite long until
		/// the write returns (with a timeout condition), esp.
		/// if the NTCAN_SOCKETS transmit timeout is set to -1
		/// (infinite).
		/// If your application can not stand infinitely long
		/// execution of the Nets::Transmit() function, then
		/// do not call Nets::Transmit() but Nets::WriteT()
		/// which does the same thing, but has an upper bound
		/// for its maximum execution time.
		/// Warning! Messages may receive different timestamps,
		/// when they are loop-backed by the CAN layer 2
		/// hardware or firmware.
		/// WriteT() ensures, that all CAN messages that
		/// have been received already but not already placed
		/// into the receive queue by the NTCAN_SOCKETS driver,
		/// are placed into the receive queue, before the
		/// WriteT () function starts. This ensures,that any
		/// message that is received WITHIN the WriteT () timeout
		/// will be loop-backed and placed into the NTCAN_SOCKETS
		/// receive queue WITHIN the WriteT () transmit timeout.
		/// Regular Transmit () messages are not flush the receive queue.
		/// Transmit time: Every CAN message contains a NTCAN_SOCKETS timestamp
		/// which correlates to the NTCAN_SOCKETS time. The transmit time is the
		/// time, when the messages first bit leaves the CAN controller
		/// hardware to the Nets::Transmit() function and is - in fact -
		/// the time when the first bit arrives at the CAN transceiver hardware.
		/// If you call Nets::Transmit() very often, it will return quicker,
		/// because the CAN fifo, and the transmit queue in NTCAN_SOCKETS,
		/// may overflow so that the Nets::Transmit() function does need to wait
		/// more than 1ms per message for the CAN transmit buffer to empty out.
		/// If you need a long loop that stresses your CAN devices
		/// transmit bandwidth fully, then you may need to insert a 1ms
		/// sleep into your loop (at least when Nets::Transmit() returns quicker
		/// than you think, but much longer than that (about 1ms) than the time
		/// it takes to transmit the message onto the CAN network (1ms at 1MBit).
		/// When do you need to insert a one-millisecond 'sleep'? Here is an idea:
		/// If you send CAN messages to your peripherals in a message recursive way,
		/// in other words, each peripheral does only sends outgoing data,
		/// after it received a CAN message successfully (a recursive scan loop),
		/// then your transmit bandwidth will be limited to about 500 CAN messages
		/// per second if your CAN bus runs 500kBit. The reason is, that the CAN bus
		/// cable must allow two signal runtimes (round trip length).
		/// If your application requires messages to be sent in a timely manner
		/// NTCAN_SOCKETS based functions may need Admin access level. Details can
		/// be found in the HTML documentation under several locations.
		/// </remarks>
		public void Send(ref CanMessage cmsg)
		{
			// One message is requested. The count written back by the driver is not returned.
			Int32 messages = 1;

			CanErrorCode err = SafeNativeMethods.canSend(handle, ref cmsg, ref messages);

			if (CanError.IsError(err))
				CanError.ThrowException(err);
		}

		/// <summary>
		/// Sends a number of CAN messages to the CAN controller.
		/// </summary>
		/// <param name="cmsgArray">Array of CAN messages data.</param>
		/// <param name="messages">Number of CAN messages in array.</param>
		public void Send(ref CanMessage[] cmsgArray, ref Int32 messages)
		{
			// messages to be sent
			Int32 txMessages = ((messages > cmsgArray.Length) ? cmsgArray.Length : messages);

			// txMessages is clamped to the array length so the driver never reads past the array,
			// but a negative count is passed through unchanged. On return it holds the number the
			// driver accepted.
			CanErrorCode err = SafeNativeMethods.canSend2(handle, cmsgArray, ref txMessages);

			if (CanError.IsError(err))
			{
				CanError.ThrowException(err);
			}
			else
			{
				// The caller's count is updated only on success. On an error the exception leaves
				// it at the requested value.
				messages = txMessages;
			}
		}

		/// <summary>
		/// Sends a single time stampted CAN message to the CAN controller (synchronous).
		/// </summary>
		/// <param name="cmsg">Data for CANopen message.</param>
		public void Send(ref CanMessageTs cmsg)
		{
			Int32 tmessages = 1;

			CanErrorCode err = SafeNativeMethods.canSendT(handle, ref cmsg, ref tmessages);

			if (CanError.IsError(err))
				CanError.ThrowException(err);
		}

		/// <summary>
		/// Sends a single time stamped CAN message to the CAN controller (synchronous).
		/// </summary>
		/// <param name="cmsg">Data for CANopen message.</param>
		[Obsolete("Use CanPort.Send(ref CanMessageTs cmsg) instead.")]
		public void SendT(ref CanMessageTs cmsg)
		{
			Send(ref cmsg);
		}

		/// <summary>
		/// Sends a number of time stamped CAN messages to the CAN controller.
		/// </summary>
		/// <param name="cmsgArray">Array of CAN messages data.</param>
		/// <param name="messages">Number of CAN messages in array.</param>
		public void Send(ref CanMessageTs[] cmsgArray, ref Int32 messages)
		{
			// messages to be sent
			Int32 txMessages = ((messages > cmsgArray.Length) ? cmsgArray.Length : messages);

			CanErrorCode err = SafeNativeMethods.canSendT2(handle, cmsgArray, ref txMessages);

			if (CanError.IsError(err))
			{
				CanError.ThrowException(err);
			}
			else
			{
				messages = txMessages;
			}
		}

		/// <summary>
		/// Sends a number of time stamped CAN messages to the CAN controller.
		/// </summary>
		/// <param name="cmsgArray">Array of CAN messages data.</param>
		/// <param name="messages">Number of CAN messages in array.</param>
		[Obsolete("Use CanPort.Send(ref CanMessageTs[] cmsgArray, ref Int32 messages) instead.")]
		public void SendT(ref CanMessageTs[] cmsgArray, ref Int32 messages)
		{
			Send(ref cmsgArray, ref messages);
		}

		/// <summary>
		/// Sends a single incl. fd network message to the CAN controller (synchronous).
		/// </summary>
		/// <param name="cmsg">Data for CANopen message.</param>
		public void Send(ref CanMessageX cmsg)
		{
			Int32 tmessages = 1;

			CanErrorCode err = SafeNativeMethods.canSendX(handle, ref cmsg, ref tmessages);

			if (CanError.IsError(err))
				CanError.ThrowException(err);
		}

		/// <summary>
		/// Sends a number of incl. fd CAN messages to the CAN controller.
		/// </summary>
		/// <param name="cmsgArray">Array of CAN messages data.</param>
		/// <param name="messages">Number of CAN messages in array.</param>
		public void Send(ref CanMessageX[] cmsgArray, ref Int32 messages)
		{
			// messages to be sent
			Int32 txMessages = ((messages > cmsgArray.Length) ? cmsgArray.Length : messages);

			CanErrorCode err = SafeNativeMethods.canSendX2(handle, cmsgArray, ref txMessages);

			if (CanError.IsError(err))
			{
				CanError.ThrowException(err);
			}
			else
			{
				messages = txMessages;
			}
		}

        /// <summary>
        /// Writes a single CAN message to the CAN controller (asynchronous).
        /// </summary>
        /// <param name="cmsg">Data for CANopen message.</param>
        public void Write(ref CanMessage cmsg)
		{
			Int32 messages = 1;

			CanErrorCode err = SafeNativeMethods.canWrite(handle, ref cmsg, ref messages, IntPtr.Zero);

			if (CanError.IsError(err))
				CanError.ThrowException(err);
		}

		/// <summary>
		/// Writes a number of CAN messages to the CAN controller (asynchronous).
		/// </summary>
		/// <param name="cmsgArray">Array of CAN messages data.</param>
		/// <param name="messages">Number of CAN messages in array.</param>
		public void Write(ref CanMessage[] cmsgArray, ref Int32 messages)
		{
			// CanMessages to be sent
			Int32 txMessages = ((messages > cmsgArray.Length) ? cmsgArray.Length : messages);
			// Same clamping as Send, but with a null overlapped pointer.
			CanErrorCode err = SafeNativeMethods.canWrite2(handle, cmsgArray, ref txMessages, IntPtr.Zero);

			if (CanError.IsError(err))
			{
				CanError.ThrowException(err);
			}
			else
			{
				messages = txMessages;
			}
		}

        /// <summary>
        /// Writes a single time stamped CAN message to the CAN controller (asynchronous).
        /// </summary>
        /// <param name="cmsg">Data for CANopen message.</param>
        public void Write(ref CanMessageTs cmsg)
		{
			Int32 messages = 1;

			CanErrorCode err = SafeNativeMethods.canWriteT(handle, ref cmsg, ref messages, IntPtr.Zero);

			if (CanError.IsError(err))
				CanError.ThrowException(err);
		}

		/// <summary>
		/// Writes a single time stamped CAN message to the CAN controller (asynchronous).
		/// </summary>
		/// <param name="cmsg">Data for CANopen message.</param>
		[Obsolete("Use CanPort.Write(ref CanMessageTs cmsg).")]
		public void WriteT(ref CanMessageTs cmsg)
		{
			Write(ref cmsg);
		}

		/// <summary>
		/// Writes a number of time stamped CAN messages to the CAN controller (asynchronous).
		/// </summary>
		/// <param name="cmsgArray">Array of CAN messages data.</param>
		/// <param name="messages">Number of CAN messages in array.</param>
		public void Write(ref CanMessageTs[] cmsgArray, ref Int32 messages)
		{
			// CanMessages to be sent
			Int32 txMessages = ((messages > cmsgArray.Length) ? cmsgArray.Length : messages);
			CanErrorCode err = SafeNativeMethods.canWriteT2(handle, cmsgArray, ref txMessages, IntPtr.Zero);

			if (CanError.IsError(err))
			{
				CanError.ThrowException(err);
			}
			else
			{
				messages = txMessages;
			}
		}

		/// <summary>
		/// Writes a number of time stamped CAN messages to the CAN controller (asynchronous).
		/// </summary>
		/// <param name="cmsgArray">Array of CAN messages data.</param>
		/// <param name="messages">Number of CAN messages in array.</param>
		[Obsolete("Use CanPort.Write(ref CanMessageTs[] cmsgArray, ref Int32 messages) instead.")]
		public void WriteT(ref CanMessageTs[] cmsgArray, ref Int32 messages)
		{
			Write(ref cmsgArray, ref messages);
		}

		/// <summary>
		/// Writes a single incl. fd CAN message to the CAN controller (asynchronous).
		/// </summary>
		/// <param name="cmsg">Data for CANopen message.</param>
		public void Write(ref CanMessageX cmsg)
		{
			Int32 messages = 1;

			CanErrorCode err = SafeNativeMethods.canWriteX(handle, ref cmsg, ref messages, IntPtr.Zero);

			if (CanError.IsError(err))
				CanError.ThrowException(err);
		}

		/// <summary>
		/// Writes a number of incl. fd CAN messages to the CAN controller (asynchronous).
		/// </summary>
		/// <param name="cmsgArray">Array of CAN messages data.</param>
		/// <param name="messages">Number of CAN messages in array.</param>
		public void Write(ref CanMessageX[] cmsgArray, ref Int32 messages)
		{
			// CanMessages to be sent
			Int32 txMessages = ((messages > cmsgArray.Length) ? cmsgArray.Length : messages);
			CanErrorCode err = SafeNativeMethods.canWriteX2(handle, cmsgArray, ref txMessages, IntPtr.Zero);

			if (CanError.IsError(err))
			{
				CanError.ThrowException(err);
			}
			else
			{
				messages = txMessages;
			}
		}


		/// <summary>
		/// Takes a single CAN message from the receive queue.
		/// </summary>
		/// <param name="cmsg">Data for CANopen message.</param>
		/// <returns>Number of received messages (0 or 1).</returns>
		public Int32 Take(ref CanMessage cmsg)
		{
			// The driver overwrites this with the number actually taken, so 0 means no message was
			// waiting and cmsg should be ignored.
			Int32 messages = 1;

			CanErrorCode err = SafeNativeMethods.canTake(handle, ref cmsg, ref messages);

			if (CanError.IsError(err))
				CanError.ThrowException(err);

			return messages;
		}

		/// <summary>
		/// Takes a number of CAN messages from the receive queue.
		/// </summary>
		/// <param name="cmsgArray">Array of CAN messages data.</param>
		/// <param name="messages">Number of CAN messages in array.</param>
		/// <returns>Number of received messages.</returns>
		public Int32 Take(ref CanMessage[] cmsgArray, Int32 messages)
		{
			// CanMessages to be read
			Int32 rxMessages = ((messages > cmsgArray.Length) ? cmsgArray.Length : messages);

			// The requested count is clamped to the array length, and the driver replaces it with
			// the number actually taken, which can be 0 when the queue is empty.
			CanErrorCode err = SafeNativeMethods.canTake2(handle, cmsgArray, ref rxMessages);

			if (CanError.IsError(err))
				CanError.ThrowException(err);

            return rxMessages;
        }

        /// <summary>
        /// Takes a single time stamped CAN message from the receive queue.
        /// </summary>
        /// <param name="cmsg">Data for CANopen message.</param>
        /// <returns>Number of received messages (0 or 1).</returns>
        public Int32 Take(ref CanMessageTs cmsg)
		{
			Int32 messages = 1;

			CanErrorCode err = SafeNativeMethods.canTakeT(handle, ref cmsg, ref messages);

			if (CanError.IsError(err))
				CanError.ThrowException(err);

			return messages;
		}

		/// <summary>
		/// Takes a number of time stamped CAN messages from the receive queue.
		/// </summary>
		/// <param name="cmsgArray">Array of CAN messages data.</param>
		/// <param name="messages">Number of CAN messages in array.</param>
		/// <returns>Number of received messages.</returns>
		public Int32 Take(ref CanMessageTs[] cmsgArray, Int32 messages)
		{
			// CanMessages to be read
			Int32 rxMessages = ((messages > cmsgArray.Length) ? cmsgArray.Length : messages);

			CanErrorCode err = SafeNativeMethods.canTakeT2(handle, cmsgArray, ref rxMessages);

			if (CanError.IsError(err))
				CanError.ThrowException(err);

            return rxMessages;
        }

        /// <summary>
        /// Takes a single incl. fd CAN message from the receive queue.
        /// </summary>
        /// <param name="cmsg">Data for CANopen message.</param>
        /// <returns>Number of received messages (0 or 1).</returns>
        public Int32 Take(ref CanMessageX cmsg)
		{
			Int32 messages = 1;

			CanErrorCode err = SafeNativeMethods.canTakeX(handle, ref cmsg, ref messages);

			if (CanError.IsError(err))
				CanError.ThrowException(err);

			return messages;
		}

		/// <summary>
		/// Takes a number of incl. fd CAN messages from the receive queue.
		/// </summary>
		/// <param name="cmsgArray">Array of CAN messages data.</param>
		/// <param name="messages">Number of CAN messages in array.</param>
		/// <returns>Number of received messages.</returns>
		public Int32 Take(ref CanMessageX[] cmsgArray, Int32 messages)
		{
			// CanMessages to be read
			Int32 rxMessages = ((messages > cmsgArray.Length) ? cmsgArray.Length : messages);

			CanErrorCode err = SafeNativeMethods.canTakeX2(handle, cmsgArray, ref rxMessages);

			if (CanError.IsError(err))
				CanError.ThrowException(err);

            return rxMessages;
        }

        /// <summary>
        /// Reads a single CAN message from the receive queue (asynchronous).
        /// </summary>
        /// <param name="cmsg">Data for CANopen message.</param>
        /// <returns>Number of received messages (0 or 1).</returns>
        public Int32 Read(ref CanMessage cmsg)
		{
			// The driver overwrites len with the number read, so it can be 0.
			Int32 len = 1;
			CanErrorCode err = SafeNativeMethods.canRead(handle, ref cmsg, ref len, IntPtr.Zero);

			if (CanError.IsError(err))
			{
				// A receive timeout is reported as -1 instead of an exception, so callers can tell
				// "nothing arrived" (-1) apart from a count. Every other error throws.
				if (CanErrorCode.ReceiveTimeout == err)
					return -1;

				CanError.ThrowException(err);
			}

			return len;
		}

		/// <summary>
		/// Reads a number of CAN messages from the receive queue (asynchronous).
		/// </summary>
		/// <param name="cmsgArray">Array of CAN messages data.</param>
		/// <returns>Number of received messages.</returns>
		public Int32 Read(ref CanMessage[] cmsgArray)
		{
			// The whole array length is offered to the driver as capacity. On return, messages
			// holds how many entries were filled.
			Int32 messages = cmsgArray.Length;

			CanErrorCode err = SafeNativeMethods.canRead2(handle, cmsgArray, ref messages, IntPtr.Zero);

			if (CanError.IsError(err))
			{
				// Same timeout rule as the single-message overload: -1 on timeout, an exception on
				// any other error.
				if (CanErrorCode.ReceiveTimeout == err)
					return -1;

				CanError.ThrowException(err);
			}

			return messages;
		}

        /// <summary>
        /// Reads a single time stamped CAN message from the receive queue (asynchronous).
        /// </summary>
        /// <param name="cmsg">Data for CANopen message.</param>
        /// <returns>Number of received messages (0 or 1).</returns>
        public Int32 Read(ref CanMessageTs cmsg)
		{
			Int32 len = 1;
			CanErrorCode err = SafeNativeMethods.canReadT(handle, ref cmsg, ref len, IntPtr.Zero);

			if (CanError.IsError(err))
			{
				if (CanErrorCode.ReceiveTimeout == err)
					return -1;

				CanError.ThrowException(err);
			}

			return len;
		}

		/// <summary>
		/// Reads a number of time stamped CAN messages from the receive queue (asynchronous).
		/// </summary>
		/// <param name="cmsgArray">Array of CAN messages data.</param>
		/// <returns>Number of received messages.</returns>
		public Int32 Read(ref CanMessageTs[] cmsgArray)
		{
			Int32 messages = cmsgArray.Length;

			CanErrorCode err = SafeNativeMethods.canReadT2(handle, cmsgArray, ref messages, IntPtr.Zero);

			if (CanError.IsError(err))
			{
				if (CanErrorCode.ReceiveTimeout == err)
					return -1;

				CanError.ThrowException(err);
			}

			return messages;
		}

		/// <summary>
		/// Reads a single incl. CAN fd message from the receive queue (asynchronous).
		/// </summary>
		/// <param name="cmsg">Data for CANopen message.</param>
		/// <returns>Number of received messages (0 or 1).</returns>
		public Int32 Read(ref CanMessageX cmsg)
		{
			Int32 len = 1;
			CanErrorCode err = SafeNativeMethods.canReadX(handle, ref cmsg, ref len, IntPtr.Zero);

			if (CanError.IsError(err))
			{
				if (CanErrorCode.ReceiveTimeout == err)
					return -1;

				CanError.ThrowException(err);
			}

			return len;
		}

		/// <summary>
		/// Reads a number of incl. fd CAN messages from the receive queue (asynchronous).
		/// </summary>
		/// <param name="cmsgArray">Array of CAN messages data.</param>
		/// <returns>Number of received messages.</returns>
		public Int32 Read(ref CanMessageX[] cmsgArray)
		{
			Int32 messages = cmsgArray.Length;

			CanErrorCode err = SafeNativeMethods.canReadX2(handle, cmsgArray, ref messages, IntPtr.Zero);

			if (CanError.IsError(err))
			{
				if (CanErrorCode.ReceiveTimeout == err)
					return -1;

				CanError.ThrowException(err);
			}

			return messages;
		}

		/// <summary>
		/// purge receive queue of open CAN port.
		/// </summary>
		public void PurgeReceiveBuffer()
		{
			// Each of these three commands needs an open handle and fails fast here instead of
			// passing -1 to the driver.
			if (INVALID_HANDLE_VALUE == handle)
				throw new InvalidOperationException("DiscardRxFifo - CAN port not open");

			// Queued received messages are dropped. Messages arriving afterwards are queued as
			// usual.
			InternalIoctl(IoctlCmd.NTCAN_IOCTL_FLUSH_RX_FIFO);
		}

		/// <summary>
		/// abort blocking read on open CAN port.
		/// </summary>
		public void AbortReception()
		{
			if (INVALID_HANDLE_VALUE == handle)
				throw new InvalidOperationException("AbortReception - CAN port not open");

			InternalIoctl(IoctlCmd.NTCAN_IOCTL_ABORT_RX);
		}

		/// <summary>
		/// aborts transmission on open CAN port.
		/// </summary>
		public void AbortTransmission()
		{
			if (INVALID_HANDLE_VALUE == handle)
				throw new InvalidOperationException("AbortTransmission - CAN port not open");

			InternalIoctl(IoctlCmd.NTCAN_IOCTL_ABORT_TX);
		}

		#region conversion methods

		/// <summary>
		/// Converts Timestamp to TimeSpan Ticks.
		/// </summary>
		/// <param name="Timestamp">Timestamp to convert.</param>
		/// <returns>Corresponding TimeSpan Ticks value.</returns>
		public Int64 ToTicks(Int64 Timestamp)
		{
			// Timestamps are scaled by TicksPerSecond before dividing, in 128 bits so the product
			// cannot overflow. For example, at 1,000,000 timestamp ticks per second, 2,500,000
			// gives 25,000,000 TimeSpan ticks (2.5 s).
			return (Int64)(((Int128)Timestamp * TimeSpan.TicksPerSecond) / m_TimestampFrequency);
		}

		/// <summary>
		/// Converts Timestamp to microseconds.
		/// </summary>
		/// <param name="Timestamp">Timestamp to convert.</param>
		/// <returns>Corresponding value in microseconds.</returns>
		public Int64 ToMicroseconds(Int64 Timestamp)
		{
			// Multiplies before dividing, in 128 bits so the product cannot overflow. For example,
			// at 8,000,000 ticks per second, 4,000,000 gives 500,000 µs.
			return (Int64)(((Int128)Timestamp * 1000000) / m_TimestampFrequency);
		}

		/// <summary>
		/// Converts TimeSpan to Timestamp value.
		/// </summary>
		/// <param name="value">TimeSpan value</param>
		/// <returns>Corresponding Timestamp value.</returns>
		public Int64 ToTimestamp(TimeSpan value)
		{
			// Inverse of ToTicks, multiplied in 128 bits so long spans at high frequencies cannot
			// overflow. For example, 1.5 s (15,000,000 ticks) at 1,000,000 ticks per second gives
			// 1,500,000.
			return (Int64)(((Int128)value.Ticks * m_TimestampFrequency) / TimeSpan.TicksPerSecond);
		}

		#endregion


		/// <summary>
		/// Returns a string representation of the CanPort object.
		/// </summary>
		/// <returns>The CanPort string representation.</returns>
		public override string ToString()
		{
			return "CAN port " + m_netNo;
		}

		#endregion




	}
}
