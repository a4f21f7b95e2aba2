using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

namespace Ixnedex.IO.Ntcan
{
  /// <summary>
  /// This is the class CanTxObjectCollection and it allows the user to store CAN transmit
  /// messages in a collection so they can be sent atomically when calling StartScheduling.
  /// Using the CanTxObjectCollection class is the only way to use the time synchronized
  /// send feature of CAN_PCI/104 boards.
  /// CanTxObjectCollection also has some methods for scheduler control (turning it on/off and
  /// updating changes made to the CanTxObjects in the collection).
  /// </summary>
  public class CanTxObjectCollection : ICollection, IDisposable
  {
    private bool disposed = false;

    /// <summary>
    /// -1 marks "no driver handle". Dispose compares against it.
    /// </summary>
    private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

    internal IntPtr handle = INVALID_HANDLE_VALUE; //!OS resource bundle
    internal readonly SafeNativeMethods.CAN_IF_STATUS status;
    internal readonly int myNetNo;  //!< Copy value of CanPort.NetNo. Used to create Id's

    internal readonly bool isValid; //!< true if the board supports time scheduled transmission

    /// <summary>
    /// Stays 1 when the board lacks scheduled transmission, because the constructor returns before
    /// reading the frequency.
    /// </summary>
    internal readonly long timestampFrequency = 1L; //!< this value is needed for conversion from tick to time stamps

    // Hold the CanTxObjects in a dictionary with the identifiers as keys
    private Dictionary<Int32, CanTxObject> txObjects;

    internal bool isRunning;   //!< true while the scheduler is started.

    // for setting scheduling values
    internal const int NTCAN_SCHED_FLAG_DIS = 0x00000002;
    internal const int NTCAN_SCHED_FLAG_ABS = 0x00000001;

    /// <summary>
    /// Initializes a new instance of the <see cref="T:CanTxObjectCollection"/> class.
    /// </summary>
    /// <param name="port">The port object that the collection belongs to.</param>
    public CanTxObjectCollection(CanPort port)
    {
      if (port == null) throw new ArgumentNullException("port");

      // When the status query succeeds but the board lacks the time scheduled transmit feature,
      // the constructor returns early. The handle then stays INVALID_HANDLE_VALUE, txObjects stays
      // null, isValid stays false and TimestampFrequency keeps 1. A failing status query does not
      // return here and still opens the port.
      if (CanError.IsSuccess(SafeNativeMethods.canStatus(port.handle, out status)) &&
        (status.BoardFeatures & (int)CanPortFeatures.Scheduling) == 0)
      {
        return;
      }

      // We need a driver handle for processing the transmit collection
      CanErrorCode error = SafeNativeMethods.canOpen(port.NetNo, 0, -1, -1, 0, 0, out handle);
      if (CanError.IsError(error))
      {
        CanError.ThrowException(error);
      }

      // A failed query keeps the frequency at 1 instead of a zero or undefined value.
      long frequency;
      if (CanError.IsSuccess(SafeNativeMethods.canGetInt64(handle, (UInt32)IoctlCmd.NTCAN_IOCTL_GET_TIMESTAMP_FREQ, out frequency)))
      {
        timestampFrequency = frequency;
      }

      // create an empty collection
      txObjects = new Dictionary<Int32, CanTxObject>();

      // store NetNo for Cmsg.Id handling
      myNetNo = port.NetNo;

      isValid = true;
    }

    #region IDisposable members
    /// <summary>
    /// Performs a <see cref="M:CanTxObjectCollection.Dispose(bool)"/> and a <see cref="M:GC.SuppressFinalized(object)"/> call.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
      // The handle is reset after closing, so a second Dispose or the finalizer never closes it
      // twice.
      if (!disposed && INVALID_HANDLE_VALUE != handle)
      {
        SafeNativeMethods.canClose(handle);
        handle = INVALID_HANDLE_VALUE;
      }

      disposed = true;
    }

    /// <summary>
    /// Finalizes an instance of the <see cref="CanTxObjectCollection"/> class.
    /// </summary>
    ~CanTxObjectCollection()
    {
      Dispose(false);
    }
    #endregion IDisposable members


    #region public members

    //! An identification number of the associated <see cref="CanPort"/>.
    public int NetNo { get { return myNetNo; } }

    //! Timestamp frequency for converting tick values into seconds.
    public long TimestampFrequency { get { return timestampFrequency; } }

    /// <summary>
    /// true if the board supports time scheduled transmission and the collection was opened.
    /// </summary>
    public bool IsValid { get { return isValid; } }

    /// <summary>
    /// true while scheduler is started by <see cref="StartScheduling"/> and stopped by <see cref="StopScheduling"/>.
    /// </summary>
    public bool IsRunning { get { return isRunning; } }

    /// <summary>
    /// Creates a copy of the <see cref="CanTxObjectCollection"/>.
    /// </summary>
    /// <returns>Returns a copy of the <see cref="CanTxObjectCollection"/>.</returns>
    public object Clone()
    {
      // The copy gets its own driver handle and adds the objects to it, so each instance closes
      // only its own handle. The copy's scheduler starts stopped.
      CanTxObjectCollection copy = (CanTxObjectCollection)this.MemberwiseClone();
      copy.isRunning = false;
      if (isValid)
      {
        CanErrorCode error = SafeNativeMethods.canOpen(myNetNo, 0, -1, -1, 0, 0, out copy.handle);
        if (CanError.IsError(error))
        {
          CanError.ThrowException(error);
        }
        copy.txObjects = new Dictionary<Int32, CanTxObject>();
        foreach (CanTxObject item in txObjects.Values) copy.Add(item);
      }
      return copy;
    }

    #endregion public members

    #region internals
    //! internal - do not use!
    private void UpdateInternal(CanTxObject item)
    {
      // scheduling properties changed
      if (item.scheduling_config_dirty)
      {
        SafeNativeMethods.CSCHED csched;
        csched = new SafeNativeMethods.CSCHED();
        csched.id = item.Cmsg.Identifier;
        // For extended frames the extended flag is ORed into the schedule id, so the driver
        // receives the frame type along with the identifier.
        if (CanMessageType.ExtendedData == item.Cmsg.Type)
        {
          csched.id |= CanMessage.NTCAN_EXTENDED;
        }
        csched.time_start = item.ScheduleStartTick;       // in ticks
        csched.time_interval = item.ScheduleIntervalTick; // in ticks

        if (item.ScheduleStartIsAbsolute)
        {
          csched.flags |= NTCAN_SCHED_FLAG_ABS;
        }
        if (!item.ScheduleEnabled)
        {
          csched.flags |= NTCAN_SCHED_FLAG_DIS;
        }

        if (CanCounterType.None != item.CounterType)
        {
          csched.flags |= (UInt32)item.CounterType;
          // The counter offset keeps only its low 3 bits (0..7) before being shifted into the
          // flags, e.g. offset 9 & 0x07 = 1.
          csched.flags |= (UInt32)(item.CounterOffset & 0x07) << SafeNativeMethods.CSCHED_FLAG_OFFS_OFFSET;
          csched.count_start = (uint)item.CounterStart;
          csched.count_stop = (uint)item.CounterWrap;
        }

        // send IOCTL
        CanErrorCode error = SafeNativeMethods.canIoctlCsched(handle, (UInt32)IoctlCmd.NTCAN_IOCTL_TX_OBJ_SCHEDULE, ref csched);
        if (CanError.IsError(error))
        {
          // failed
          throw new IOException(String.Format("Invalid scheduling configuration: {0}", error));
        }

        // While the scheduler runs, the scheduling flag stays set, so every later Update sends the
        // schedule configuration again.
        if (!isRunning)
        {
          item.scheduling_config_dirty = false;
        }
      }

      // auto rtr properties changed
      if (item.auto_rtr_config_dirty)
      {
        // enable or disable auto rtr
        if (item.AutoRtrEnabled)
        {
          CanErrorCode error = SafeNativeMethods.canIoctlCmsg(handle, (UInt32)IoctlCmd.NTCAN_IOCTL_TX_OBJ_AUTOANSWER_ON, ref item.Cmsg);
          if (CanError.IsError(error))
          {
            throw new IOException(String.Format("Error enabling Auto-RTR: {0}", error));
          }
        }
        else
        {
          CanErrorCode error = SafeNativeMethods.canIoctlCmsg(handle, (UInt32)IoctlCmd.NTCAN_IOCTL_TX_OBJ_AUTOANSWER_OFF, ref item.Cmsg);
          if (CanError.IsError(error))
          {
            throw new IOException(String.Format("Error disabling Auto-RTR: {0}", error));
          }
        }

        // This flag is cleared only after the driver call succeeds. If the call throws, the flag
        // stays set and the next Update retries.
        item.auto_rtr_config_dirty = false;
      }

      // Cmsg changed
      if (item.data_dirty)
      {
        CanErrorCode error = SafeNativeMethods.canIoctlCmsg(handle, (UInt32)IoctlCmd.NTCAN_IOCTL_TX_OBJ_UPDATE, ref item.Cmsg);
        if (CanError.IsError(error))
        {
          throw new IOException(String.Format("Error updating data: {0}", error));
        }
        // Cleared only on success. The three steps run in the order schedule, Auto-RTR, data, so
        // an exception in an earlier step leaves the later dirty flags untouched.
        item.data_dirty = false;
      }
    }
    #endregion internals

    #region public modifiers
    /// <summary>
    /// Adds a new element to the collection.
    /// </summary>
    /// <param name="item">new <see cref="CanTxObject"/> element.</param>
    public void Add(CanTxObject item)
    {
      if (item == null) throw new ArgumentNullException("Object must not be null");
      // The key is the identifier number alone, so a standard and an extended message with the
      // same number count as duplicates.
      if (txObjects.ContainsKey(item.Cmsg.Identifier)) throw new ArgumentException("Object already exist");

      // Add item to device driver
      if (CanError.IsError(SafeNativeMethods.canIoctlCmsg(handle, (UInt32)IoctlCmd.NTCAN_IOCTL_TX_OBJ_CREATE, ref item.Cmsg)))
      {
        throw new IOException("Error creating device driver object");
      }

      // Device driver objects contains all items, so all flags needs to be resetted
      item.auto_rtr_config_dirty = true;
      // A new driver object holds none of the item's settings yet. Marking them dirty makes
      // UpdateInternal send the full schedule and Auto-RTR state.
      item.scheduling_config_dirty = true;
      item.auto_rtr_config_dirty = true;

      // Set device driver object propterties with item values
      UpdateInternal(item);

      // Store element in collection
      txObjects.Add(item.Cmsg.Identifier, item);
    }

    /// <summary>
    /// Removes an element from the collection. This will not change the status for the message registered with NTCAN driver.
    /// </summary>
    /// <param name="item">It must be an element in the collection. The element should not be changed.</param>
    public void Remove(CanTxObject item)
    {
      if (item == null) throw new ArgumentNullException("Object must not be null");
      if (false == txObjects.ContainsKey(item.Cmsg.Identifier)) throw new ArgumentException("Object does not exist");
      // Removal is refused while the scheduler runs. StopScheduling must come first.
      if (true == isRunning) throw new InvalidOperationException("Scheduling is active");

      // Remove item from device driver
      if (CanError.IsError(SafeNativeMethods.canIoctlCmsg(handle, (UInt32)IoctlCmd.NTCAN_IOCTL_TX_OBJ_DESTROY, ref item.Cmsg)))
      {
        throw new IOException("Error deleting device driver object");
      }

      // Remove item from object collection
      txObjects.Remove(item.Cmsg.Identifier);
    }

    /// <summary>
    /// Updates an element of the collection.
    /// </summary>
    /// <param name="item">It must be an element in the collection. The element might be changed by properties.</param>
    public void Update(CanTxObject item)
    {
      if (item == null) throw new ArgumentNullException("Object must not be null");
      if (false == txObjects.ContainsKey(item.Cmsg.Identifier)) throw new ArgumentException("Object does not exist");

      // Set device driver object propterties with item values
      UpdateInternal(item);
    }

    /// <summary>
    /// Starts the scheduler for time synchronized sending on all CAN_PCI/104 boards.
    /// </summary>
    public void StartScheduling()
    {
      CanErrorCode error = SafeNativeMethods.canIoctl(handle, (UInt32)IoctlCmd.NTCAN_IOCTL_TX_OBJ_SCHEDULE_START, IntPtr.Zero);
      if (CanError.IsError(error))
      {
        throw new IOException(String.Format("Driver returns with error: {0}", error));
      }
      else
      {
        // isRunning changes only after the driver accepts the command, so a failed start leaves
        // the previous state.
        isRunning = true;
      }
    }

    /// <summary>
    /// Stops the scheduler.
    /// </summary>
    public void StopScheduling()
    {
      CanErrorCode error = SafeNativeMethods.canIoctl(handle, (UInt32)IoctlCmd.NTCAN_IOCTL_TX_OBJ_SCHEDULE_STOP, IntPtr.Zero);
      if (CanError.IsError(error))
      {
        throw new IOException(String.Format("Driver returns with error: {0}", error));
      }
      else
      {
        // As with start, a failed stop leaves isRunning unchanged.
        isRunning = false;
      }
    }
    #endregion public modifiers

    #region ICollection members
    void ICollection.CopyTo(Array array, int index)
    {
      // Items are written in dictionary order starting at index. Array.SetValue throws when the
      // array is too short.
      foreach (KeyValuePair<int, CanTxObject> item in txObjects)
      {
        array.SetValue(item.Value, index);
        ++index;
      }
    }

    int ICollection.Count { get { return txObjects.Count; } }

    bool ICollection.IsSynchronized { get { return false; } }

    /// <summary>
    /// The collection itself is the lock object, and IsSynchronized reports no internal locking.
    /// </summary>
    object ICollection.SyncRoot { get { return this; } }
    #endregion ICollection members

    #region IEnumerable members
    /// <summary>
    /// Returns a typesafe enumerator for the <see cref="CanTxObjectCollection"/>.
    /// </summary>
    /// <returns></returns>
    public IEnumerator<CanTxObject> GetEnumerator()
    {
      return new CanTxObjectEnumerator(txObjects.Values);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
    #endregion IEnumerable members
  }
}
