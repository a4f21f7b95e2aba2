namespace Ixnedex.IO.Ntcan
{
	using System;
	using System.Text;
	using System.Collections.Generic;

	/// <summary>
	/// Represents a message object for transmission.
	/// This is a convenience wrapper around a <see cref="CanMessage"/> instance that allows rapid modification of
	/// scheduling behavior and identifier/data content between transmissions
	/// </summary>
	public class CanTxObject
	{
		/// <summary>
		/// Initializes a new instance of the CanTxObject class.
		/// </summary>
		/// <param name="cmsg">The CAN message that is encapsulated by this object</param>
		/// <exception cref="ArgumentException">If the message type is <see cref="CanMessageType.Status"/></exception>
		public CanTxObject(CanMessage cmsg)
		{
			// Status messages are rejected because they cannot be queued for transmission.
			if (CanMessageType.Status == cmsg.Type)
			{
				throw new ArgumentException("Invalid message type");
			}

			// The message is stored as given, and the indexer and setters below modify it in
			// place.
			Cmsg				= cmsg;
			auto_rtr_enabled		= false;
			scheduling_enabled	= false;
		}

		/// <summary>
		/// Gets a value indicating whether ScheduleStartTick, ScheduleIntervalTick and associated scheduling parameters
		/// are configured for this object.
		/// </summary>
		public bool ScheduleEnabled
		{
			get => scheduling_enabled;
            set
            {
                // The flag is raised only on a real change, so writing the current value again
                // does not force a reconfiguration. The same pattern is used by every scheduling
                // and counter setter below.
                if (scheduling_enabled != value)
                {
                    scheduling_config_dirty	= true;
                    scheduling_enabled		= value;
                }
            }
        }

		/// <summary>
		/// Gets or sets a value indicating whether automatic RTR transmissions should be enabled for this object.
		/// </summary>
		public bool AutoRtrEnabled
		{
			get => auto_rtr_enabled;

			set
            {
                if (auto_rtr_enabled != value)
                {
                    // Kept apart from scheduling_config_dirty so the auto-RTR setting can be
                    // updated on its own.
                    auto_rtr_config_dirty	= true;
                    auto_rtr_enabled		= value;
                }
            }
        }


		/// <summary>
		/// Gets or sets the value of the byte stored at the specified index.
		/// </summary>
		/// <value></value>
		/// <exception cref="IndexOutOfRangeException">If the index is outside the range 0..7</exception>
		[System.Runtime.CompilerServices.IndexerName("Data")]
		public byte this[int index]	
		{
			get => Cmsg[index];

			set
			{
				Cmsg[index]	= value;
				// Any change to payload, length or RTR marks the data for resending; this flag
				// never affects the scheduling flags.
				data_dirty	= true;
			}
		}


		/// <summary>
		/// Gets the identifier of the associated CAN message.
		/// </summary>
		public int Identifier => Cmsg.Identifier;

		/// <summary>
		/// Gets the type of the associated CAN message.
		/// </summary>
		public CanMessageType Type => Cmsg.Type;

		/// <summary>
		/// Gets or sets the associated CAN message's data length.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">
		/// If the value supplied is outside the range 0..8
		/// </exception>
        public byte DataLength
		{
			get => Cmsg.DataLength;
            set
            {
                Cmsg.DataLength	= value;
                data_dirty		= true;
            }
        }

		/// <summary>
		/// Gets or sets a value indicating whether the associated message will have its RTR (Remote Transmission request)
		/// bit set.  This is usually done when requesting messages.
		/// </summary>
        public bool RemoteTransmissionRequest
		{
			get => Cmsg.RemoteTransmissionRequest;

			set
			{
				Cmsg.RemoteTransmissionRequest	= value;
				data_dirty						= true;
			}
		}


		/// <summary>
		/// Gets or sets the start delay for CAN message transmission scheduling
		/// </summary>
		/// <remarks>
		/// <para>This method will not start transmission immediately unless you set this value to 0.  Instead,
		/// the value of the start delay is added to the current time upon
		/// <see cref="CanPort.WriteQueue(CanTxObject)">queue submission</see>.  This means that messages submitted later will be send
		/// out later at a fixed latency from the time they were submitted ot the port, rather than earlier.</para>
		///
		/// <para>If you want to specify an absolute time instead pass a non-zero value to this property and then set
		/// <see cref="ScheduleStartIsAbsolute"/> to <see langword="true"/>.  That will cause the time to remain as the value you
		/// set it to when queued.  Keep in mind that if the message you queue has a start time after the messages you queued before it
		/// they will still be sent along the time way round robin, but there will be a "gap" in the bus activity as the application waits
		/// for the specified delay to elapse.</para>
		///
		/// <para>To disable scheduling and transmit a message propmtly (or at least as promptly as possible) keep this value (and ScheduleIntervalTick)
		/// at zero and set <see cref="ScheduleEnabled"/> to <see langword="false"/>.</para>
		/// </remarks>
		/// <value>The scheduled transmission start tick</value>
		public long ScheduleStartTick
		{
			get => (long)schedule_start_tick;
            set
			{
				// Compared through the long view of the ulong field; negative values are stored in
				// two's complement and read back unchanged.
				if ((long)schedule_start_tick != value)
				{
					scheduling_config_dirty	= true;
					schedule_start_tick		= (ulong)value;
				}
			}
		}


		/// <summary>
		/// Gets or sets a flag indicating whether the scheduled transmission start time specified by <see cref="ScheduleStartTick"/>
		/// is an absolute value.  Relative start times (specifed here if set to <see langword="false"/>) occur that many ticks
		/// past the time the message is submitted to the port schedule and hence depend on the order messages are queued by
		/// the application.  Absolute times are relative to the next time the transmission port schedule is restarted.
		/// </summary>
		public bool ScheduleStartIsAbsolute
		{
			get => schedule_start_is_absolute;
            set
			{
				if (schedule_start_is_absolute != value)
				{
					scheduling_config_dirty		= true;
					schedule_start_is_absolute	= value;
				}
			}
		}


		/// <summary>
		/// Gets or sets the interval between periodic retransmit attempts for this message (granularity:
		/// 1ms by default but can be changed via <see cref="CanPort.Ioctl_SetTimeGranularity(int)"/>)
		/// </summary>
		public long ScheduleIntervalTick
		{
			get => (long)schedule_interval_tick;
            set
			{
				if ((long)schedule_interval_tick != value)
				{
					scheduling_config_dirty	= true;
					schedule_interval_tick	= (ulong)value;
				}
			}
		}


		/// <summary>
		/// Gets or sets the counter type to use for this message, or <see cref="CanCounterType.Disable"/> (default)
		/// to disable counters
		/// </summary>
		public CanCounterType CounterType
		{
			get => counter_type;
            set
			{
				if (counter_type != value)
				{
					scheduling_config_dirty	= true;
					counter_type			= value;
				}
			}
		}


		/// <summary>
		/// Obtains or sets the offset of the counter data byte.  Values are zero-based: Offset 0 corresponds to the first message (byte) 
		/// in data area. Setting <see cref="CounterType"/> to <see cref="CanCounterType.Disable"/> effectively disables counter operation.
		/// </summary>
		public byte CounterOffset
		{
			get => counter_offset;
            set
			{
				if (counter_offset != value)
				{
					scheduling_config_dirty	= true;
					counter_offset			= value;
				}
			}
		}


		/// <summary>
		/// Obtains or sets the counter start, usually zero.  Besides  <see cref="CanCounterType.Disable"/>, other types are
        /// <see cref="CanCounterType.Bit8"/>, <see cref="CanCounterType.Bit16"/>, and <see cref="CanCounterType.Bit32"/>.
        /// Setting the counter  start to a negative value means taking the current counter value before send.
		/// </summary>
		public long CounterStart
		{
			get => counter_start;
            set
			{
				if (counter_start != value)
				{
					scheduling_config_dirty	= true;
					counter_start			= value;
				}
			}
		}

		/// <summary>
		/// Obtains or sets the counter wrap-around value, i.e. when to set the counter to its initial value. For example if the
		/// counter is 8-bit and the wrap is set to 4, the data byte will get the following consecutive
		/// values each time the message is transmitted: (1,2,3,4,1,2,..). If wrap is less than Start, or if the
		/// counter type is <see cref="CanCounterType.Disable"/>, the counter will not wrap around.
		/// </summary>
		public long CounterWrap
		{
			get => counter_wrap;
            set
			{
				if (counter_wrap != value)
				{
					scheduling_config_dirty	= true;
					counter_wrap			= value;
				}
			}
		}

		/// <summary>
		/// Gets a string representation of this instance
		/// </summary>
		public override string ToString()
		{
			StringBuilder buf;

            buf = new StringBuilder(80);

			// isValid is readonly and never assigned, so it is always false and this text always
			// appears.
			if (!isValid)
			{
				buf.Append("Scheduling configuration invalid");
			}

			return buf.ToString();
		}

		/// <summary>
		/// These flags are only ever set in this class; clearing them after a submission is left to
		/// the code that reads them.
		/// </summary>
		internal bool auto_rtr_config_dirty;
		internal bool scheduling_config_dirty;
		internal bool data_dirty;

		internal readonly bool isValid;
		internal CanMessage Cmsg;

		bool auto_rtr_enabled;

		ulong schedule_start_tick;
		bool schedule_start_is_absolute;
		ulong schedule_interval_tick;
		bool scheduling_enabled;
		CanCounterType counter_type;
		byte counter_offset;
		long counter_start;
		long counter_wrap;
	}


	/// <summary>
	/// Enumerator over the <see cref="CanTxObject"/>s of a <see cref="CanTxObjectCollection"/>
	/// </summary>
	public class CanTxObjectEnumerator : IEnumerator<CanTxObject>
	{
		private readonly IEnumerator<CanTxObject> objects;

		internal CanTxObjectEnumerator(IEnumerable<CanTxObject> objects)
		{
			this.objects = objects.GetEnumerator();
		}

		/// <summary>
		/// Advances to next message in collection
		/// </summary>
		public bool MoveNext() => objects.MoveNext();

		///<summary>Resets message collection</summary>
		public void Reset() => objects.Reset();

		/// <summary>
		/// Empty because the enumerator holds no resources.
		/// </summary>
		void IDisposable.Dispose()
        {}

		/// <summary>
		/// Returns current object
		/// </summary>
		public object Current => objects.Current;

		CanTxObject IEnumerator<CanTxObject>.Current => objects.Current;
	}
}
