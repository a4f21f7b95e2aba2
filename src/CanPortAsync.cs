using System;
using System.Threading;

namespace Ixnedex.IO.Ntcan
{
	/// <summary>
	/// <p>CanPortAsync provides asynchronous access to can port via delegates.</p>
	/// 
	/// <code>
	/// public delegate void CanDataHandler&lt;T&gt;(ref T[] cmsgArray, ref int messages);
	/// </code>
	/// 
	/// <p>
	/// Register a handler with one of the AddHandler methods
	/// taking CanDataHandler for CanMessage, CanMessageTs or
	/// CanMessageX to take care of incoming can messages.
	/// </p>
	/// 
	/// <p>
	/// The delegate method is called with received messages and
	/// once with zero messages at the end of operation,
	/// after <seealso cref="Close"/>.
	/// Therefore the messages return value may be zero.
	/// </p>
	/// <p>
	/// The order of the messages is random when the connection is in
	/// FifoMode, which is the default.
	/// Register multiple message filter to setup for FifoMode
	/// to avoid this behaviour.
	/// </p>
	/// <p>
	/// The delegate method will be called in the context of the
	/// receive thread. Make sure you don't do to much things in this
	/// context, because it will lead to data loss in case of highspeed
	/// datastreams.
	/// </p>
	/// <p>
	/// To configure and start asynchronous access follow this steps:</p>
	/// <code>
	/// CanPortAsync port = new CanPortAsync(0);
	/// port.AddHandler(myHandler);
	/// port.Open();</code>
	/// <p>
	/// <see cref="ICanPort"/>
	/// </p>
	/// </summary>
	public class CanPortAsync : CanPort
	{
		private Thread receiveThread;
		private CanDataHandler<CanMessage> handler;
		private CanDataHandler<CanMessageTs> handlerTs;
		private CanDataHandler<CanMessageX> handlerX;
		int rxQueueSize;
		bool ReceiveTimestamps;
		int runWorker = 0;

		/// <summary>
		/// Initializes a new instance of the <see cref="CanPortAsync"/> class
		/// in operational mode FifoMode, transmit timeout 1000 ms,
		/// receive and transmit queue size 128 and 32, respectively. 
		/// </summary>
		/// <param name="netNo">
		/// higher level assigned logical net number (0 to 127)
		/// associated with the switched on CANcard used by a task
		/// to communicate with this instance.
		/// This is <b>not</b> the CAN channel number.
		/// </param>
		/// <exception cref="ArgumentOutOfRangeException">
		/// Thrown if netNo is out of range.
		/// </exception>
		public CanPortAsync(int netNo) : this(netNo, CanPortMode.FifoMode) { }
		/// <summary>
		/// Initializes a new instance of the <see cref="CanPortAsync"/> class
		/// with specified operational mode, transmit timeout 1000 ms,
		/// receive and transmit queue size 128 and 32, respectively. 
		/// </summary>
		/// <param name="netNo">
		/// higher level assigned logical net number (0 to 127)
		/// associated with the switched on CANcard used by a task
		/// to communicate with this instance.
		/// This is <b>not</b> the CAN channel number.
		/// </param>
		/// <param name="mode">
		/// combination of operational modes
		/// to be applied when using this instance.
		/// </param>
		/// <exception cref="ArgumentOutOfRangeException">
		/// Thrown if netNo is out of range, mode is not defined,
		/// or an error occured.
		/// </exception>
		public CanPortAsync(int netNo, CanPortMode mode) : this(netNo, mode, 1000) { }
		/// <summary>
		/// Initializes a new instance of the <see cref="CanPortAsync"/> class
		/// with specified operational mode and transmit timeout,
		/// receive and transmit queue size 128 and 32, respectively. 
		/// </summary>
		/// <param name="netNo">
		/// higher level assigned logical net number (0 to 127)
		/// associated with the switched on CANcard used by a task
		/// to communicate with this instance.
		/// This is <b>not</b> the CAN channel number.
		/// </param>
		/// <param name="mode">
		/// combination of operational modes
		/// to be applied when using this instance.
		/// </param>
		/// <param name="transmitTimeout">
		/// maximum time in milliseconds to block a Write operation.
		/// Time out of -1 waits infinite.
		/// </param>
		/// <exception cref="ArgumentOutOfRangeException">
		/// Thrown if netNo is out of range, mode is not defined,
		/// or an error occured.
		/// </exception>
		public CanPortAsync(int netNo, CanPortMode mode, int transmitTimeout) : this(netNo, mode, transmitTimeout, 128, 32) { }
		/// <summary>
		/// Initializes a new instance of the <see cref="CanPortAsync"/> class
		/// with specified operational mode, transmit timeout
		/// and receive/transmit queue size.
		/// </summary>
		/// <param name="netNo">
		/// higher level assigned logical net number (0 to 127)
		/// associated with the switched on CANcard used by a task
		/// to communicate with this instance.
		/// This is <b>not</b> the CAN channel number.
		/// </param>
		/// <param name="mode">
		/// combination of operational modes
		/// to be applied when using this instance.
		/// </param>
		/// <param name="transmitTimeout">
		/// maximum time in milliseconds to block a Write operation.
		/// Time out of -1 waits infinite.
		/// </param>
		/// <param name="receiveQueueSize">
		/// max. number of receive messages the instance is able to buffer.
		/// Must be greater than 0.
		/// </param>
		/// <param name="transmitQueueSize">
		/// max. number of transmit messages the instance is able to buffer.
		/// Must be greater than 0.
		/// </param>
		/// <exception cref="ArgumentOutOfRangeException">
		/// Thrown if netNo is out of range, mode is not defined,
		/// or an error occured.
		/// </exception>
		public CanPortAsync(int netNo, CanPortMode mode, int transmitTimeout, int receiveQueueSize, int transmitQueueSize)
			: base(netNo, mode, 0, transmitTimeout, receiveQueueSize, transmitQueueSize)
		{
			// Any bit outside the defined CanPortMode values makes the OR differ from the mask.
			// Example: with a mask of 0x0F, mode 0x10 gives 0x1F and is rejected.
			if (((int)mode | CanUtil.ValueMask<CanPortMode>()) != CanUtil.ValueMask<CanPortMode>())
				throw new ArgumentOutOfRangeException("mode");
			// Object mode is rejected because the receive loop only reads FIFO batches.
			if ((mode & CanPortMode.ObjectMode) != 0)
				throw new ArgumentOutOfRangeException("mode", "CanPortMode.ObjectMode not supported");
			// The receive array is sized to the receive queue, so one Read can return up to a full
			// queue in a single batch.
			this.rxQueueSize = receiveQueueSize;
			receiveThread = new Thread(ReceiverThread);
			// The thread is created here but started only in Open; setting Priority before Open
			// applies from the first read.
			receiveThread.Name = "CanPortAsync::ReceiverThread()";
		}

		/// <summary>
		/// The lock covers only Start and Join; Open and Close calls from different threads are
		/// serialized only around those two calls.
		/// </summary>
		private object thisLock = new Object();//安全用

		//受信スレッド
		private void ReceiverThread()
		{
			int messages;
			if ((Mode & CanPortMode.CanFd) != 0)
			{
				CanMessageX[] messArrayX = new CanMessageX[rxQueueSize];
				// CompareExchange with equal comparand and value is an atomic read of runWorker.
				// It gives a fresh value on each pass without changing the flag.
				while (1 == Interlocked.CompareExchange(ref runWorker, 0, 0))
				{
					try
					{
						// Read fills the same array on every pass, so a handler must copy any
						// messages it keeps before returning.
						messages = base.Read(ref messArrayX);
						// Handlers run on this thread; a slow handler delays the next Read and the
						// receive queue can overflow.
						if (messages > 0) handlerX?.Invoke(ref messArrayX, ref messages);
					}
					catch (InvalidOperationException) { break; }
					catch (System.IO.IOException) { break; }
				}
				if (handlerX != null)
				{
					// The final call with zero messages tells the handler the receiver has
					// stopped. It is made whether the loop ended by flag or by exception.
					messages = 0;
					handlerX?.Invoke(ref messArrayX, ref messages);
				}
			}
			else if (ReceiveTimestamps)
			{
				CanMessageTs[] messArrayTs = new CanMessageTs[rxQueueSize];
				while (1 == Interlocked.CompareExchange(ref runWorker, 0, 0))
				{
					try
					{
						messages = base.Read(ref messArrayTs);
						if (messages > 0) handlerTs?.Invoke(ref messArrayTs, ref messages);
					}
					catch (InvalidOperationException) { break; }
					catch (System.IO.IOException) { break; }
				}
				if (handlerTs != null)
				{
					messages = 0;
					handlerTs?.Invoke(ref messArrayTs, ref messages);
				}
			}
			else
			{
				CanMessage[] messArray = new CanMessage[rxQueueSize];
				while (1 == Interlocked.CompareExchange(ref runWorker, 0, 0))
				{
					try
					{
						messages = base.Read(ref messArray);
						if (messages > 0) handler?.Invoke(ref messArray, ref messages);
					}
					catch (InvalidOperationException) { break; }
					catch (System.IO.IOException) { break; }
				}
				if (handler != null)
				{
					messages = 0;
					handler?.Invoke(ref messArray, ref messages);
				}
			}
		}

		///<overloads>
		///<summary>
		///Starts to provide asynchronous access to the network via delegates.
		///</summary>
		///<para>
		///The delegate method is called once with zero messages
		///at the end of operation. Therefore the messages return value may be zero.
		///</para>
		///</overloads>
		public void Open()
		{
			base.Open();
			// Status messages are added to the filter right after the port opens, so handlers also
			// receive status messages together with data.
			AddToMessageFilter(CanMessageType.Status, 0);//Register to recieve status messages
			// Sets runWorker from 0 to 1 only, so a flag already at 1 stays unchanged. It must be
			// set before Start, or the thread would see 0 and leave the loop at once.
			Interlocked.CompareExchange(ref runWorker, 1, 0);
			lock (thisLock)
			{
				// A Thread can be started only once, so an Open after Close starts a new one with
				// the same name.
				if ((receiveThread.ThreadState & ThreadState.Unstarted) == 0)
					receiveThread = new Thread(ReceiverThread) { Name = receiveThread.Name };
				receiveThread.Start();
			}
		}

		/// <summary>
		/// Starts to provide asynchronous access to the network
		/// via delegates with or without hardware timestamps.
		/// </summary>
		/// <param name="EnableTimestamps">Enable = true, Disable = false (default).
		/// Ignored when the driver does not provides timestamps.
		/// </param>
		/// <remarks>
		/// <see cref="Open()"/>
		/// </remarks>
		public void Open(bool EnableTimestamps)
		{
			// Must be set before Open starts the thread, because ReceiverThread reads it only
			// once, when it begins.
			ReceiveTimestamps = EnableTimestamps;
			Open();
		}

		/// <summary>
		/// Stops asynchronous access to the network via delegates.
		/// </summary>
		/// <remarks>
		/// To avoid the receiver thread to abort abnormally,
		/// close the network before terminating operation with the network.
		/// </remarks>
		public void Close()
		{
			// Clearing the flag before base.Close lets the loop stop even when Read returns
			// normally instead of throwing.
			Interlocked.CompareExchange(ref runWorker, 0, 1);
			base.Close();
			lock (thisLock)
			{
				// Waits up to 10000 ms for the final zero-message handler call to finish. If the
				// thread is still running after that, it is aborted.
				if (!receiveThread.Join(10000))	receiveThread.Abort();
			}
		}

		/// <summary>
		/// Add a handler to the can data handler.
		/// Used when neither CAN FD mode nor timestamps are enabled.
		/// </summary>
		/// <param name="canDataHandler">
		/// Custom can data handler.
		/// Use this handler to access receive/transmit data queue.</param>
		/// <see cref="CanDataHandler"/>
		public void AddHandler(CanDataHandler<CanMessage> canDataHandler)
		{
			// Null is ignored so the multicast delegate never gets a null entry. Adding while the
			// thread runs takes effect on the next batch.
			if (canDataHandler != null) handler += canDataHandler;
		}
		/// <summary>
		/// Add a handler to the can data handler with timestamps.
		/// Used instead of the can data handler without timestamps
		/// when timestamps are enabled.
		/// </summary>
		/// <param name="canDataHandler">
		/// Custom can data handler with hardware timestamps.
		/// Use this handler to access receive/transmit data queue.</param>
		/// <see cref="CanDataHandler"/>
		public void AddHandler(CanDataHandler<CanMessageTs> canDataHandler)
		{
			if (canDataHandler != null) handlerTs += canDataHandler;
		}
		/// <summary>
		/// Add a handler to the CAN FD can data handler.
		/// Used instead of the other can data handlers in CAN FD mode.
		/// </summary>
		/// <param name="canDataHandler">
		/// Custom can data handler expecting CanMessageX type messages.
		/// Use this handler to access receive/transmit data queue.</param>
		/// <see cref="CanDataHandler"/>
		public void AddHandler(CanDataHandler<CanMessageX> canDataHandler)
		{
			if (canDataHandler != null) handlerX += canDataHandler;
		}
		/// <summary>
		/// Remove a handler
		/// </summary>
		/// <param name="canDataHandler">
		/// Custom can data handler
		/// </param>
		/// <remarks>
		/// Take care when overrides the can data handler to remove the handler later.
		/// Hint: Enable an event handler in your application and call
		/// <see cref="Close"/> to terminate the receive thread.
		/// </remarks>
		public void RemoveHandler(CanDataHandler<CanMessage> canDataHandler)
		{
			// Removing a handler that was never added leaves the delegate unchanged. Removing the
			// last one sets the field to null, so later batches are skipped.
			if (canDataHandler != null) handler -= canDataHandler;
		}
		/// <summary>
		/// Remove a handler
		/// </summary>
		/// <param name="canDataHandler">
		/// Custom can data handler with timestamps
		/// </param>
		/// <remarks>
		/// Take care when overrides the can data handler to remove the handler later.
		/// Hint: Enable an event handler in your application and call
		/// <see cref="Close"/> to terminate the receive thread.
		/// </remarks>
		public void RemoveHandler(CanDataHandler<CanMessageTs> canDataHandler)
		{
			if (canDataHandler != null) handlerTs -= canDataHandler;
		}
		/// <summary>
		/// Remove a handler
		/// </summary>
		/// <param name="canDataHandler">
		/// Custom can data handler expecting CanMessageX type messages
		/// </param>
		/// <remarks>
		/// Take care when overrides the can data handler to remove the handler later.
		/// Hint: Enable an event handler in your application and call
		/// <see cref="Close"/> to terminate the receive thread.
		/// </remarks>
		public void RemoveHandler(CanDataHandler<CanMessageX> canDataHandler)
		{
			if (canDataHandler != null) handlerX -= canDataHandler;
		}

		/// <summary>
		/// Receive thread priority
		/// </summary>
		/// <value>
		/// Priority of the receive thread
		/// </value>
		/// <see cref="Thread.Priority"/>
		public ThreadPriority Priority
		{
			// After the thread has ended, reading or setting it throws ThreadStateException until
			// the next Open starts a new thread.
			get { return receiveThread.Priority; }
			set { receiveThread.Priority = value; }
		}
		/// <summary>
		/// True if still alive thread, false if terminated
		/// </summary>
		/// <value>
		/// Read only.
		/// The receive thread is alive after <see cref="CanPort.Open"/>
		/// until <see cref="CanPort.Close"/> was called.
		/// </value>
		/// <see cref="Thread.IsAlive"/>
		public bool IsAlive
		{
			// Becomes false after Close or after the loop leaves on a read exception, even while
			// the port object still exists.
			get { return receiveThread.IsAlive; }
		}
	}
}
