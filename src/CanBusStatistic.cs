namespace Ixnedex.IO.Ntcan {

    /// <summary>
    ///     Contains statistics information about a CAN bus channel.
    /// </summary>
    /// <remarks>
    ///     This class is immutable.
    /// </remarks>
    public class CanBusStatistic {
        private readonly long timestamp;
        private readonly int rxFrameStdData;
        private readonly int rxFrameStdRtr;
        private readonly int rxFrameExtData;
        private readonly int rxFrameExtRtr;
        private readonly int txFrameStdData;
        private readonly int txFrameStdRtr;
        private readonly int txFrameExtData;
        private readonly int txFrameExtRtr;
        private readonly int ctrlOverrun;
        private readonly int fifoOverrun;
        private readonly int errorFrames;
        private readonly int rxBytes;
        private readonly int txBytes;
        private readonly int abortedFrames;
        private readonly int rxFramesFd;
        private readonly int txFramesFd;
        private readonly long bitCount;
        private readonly bool isValid;

        /// <summary>
        /// Used for a failed query: every counter stays 0 and isValid stays false, so callers must
        /// check IsValid before trusting the zeros.
        /// </summary>
        internal CanBusStatistic() { }

        internal CanBusStatistic(SafeNativeMethods.CAN_BUS_STATISTIC statistic) {
            isValid = true;
            // Masking with long.MaxValue clears the sign bit, so a counter that has wrapped past
            // the signed range reads as non-negative instead of negative.
            timestamp = (long)statistic.Timestamp & long.MaxValue;
            // Each 32-bit counter is masked with int.MaxValue so its value always stays in
            // 0..int.MaxValue, e.g. an unsigned 0x80000005 becomes 5.
            rxFrameStdData = (int)statistic.RxFrameStdData & int.MaxValue;
            rxFrameStdRtr = (int)statistic.RxFrameStdRtr & int.MaxValue;
            rxFrameExtData = (int)statistic.RxFrameExtData & int.MaxValue;
            rxFrameExtRtr = (int)statistic.RxFrameExtRtr & int.MaxValue;
            txFrameStdData = (int)statistic.TxFrameStdData & int.MaxValue;
            txFrameStdRtr = (int)statistic.TxFrameStdRtr & int.MaxValue;
            txFrameExtData = (int)statistic.TxFrameExtData & int.MaxValue;
            txFrameExtRtr = (int)statistic.TxFrameExtRtr & int.MaxValue;
            ctrlOverrun = (int)statistic.CtrlOverrun & int.MaxValue;
            fifoOverrun = (int)statistic.FifoOverrun & int.MaxValue;
            errorFrames = (int)statistic.ErrorFrames & int.MaxValue;
            abortedFrames = (int)statistic.AbortedFrames & int.MaxValue;
            // RxBytes, TxBytes and BitCount are copied unconditionally; their meaning depends on
            // the driver mode described in the property docs.
            rxBytes = (int)statistic.RxBytes & int.MaxValue;
            txBytes = (int)statistic.TxBytes & int.MaxValue;
            rxFramesFd = (int)statistic.RxFramesFd & int.MaxValue;
            txFramesFd = (int)statistic.TxFramesFd & int.MaxValue;
            bitCount = (long)statistic.BitCount & long.MaxValue;
        }

        /// <summary>
        ///     The timestamp when the values of this <see cref="CanBusStatistic" /> instance have been retrieved from the driver.
        /// </summary>
        /// <value>Microsecond timestamp since January 1st, 1970, 00:00.</value>
        public long Timestamp {
            get {
                return timestamp;
            }
        }

        /// <summary>
        ///     Total number of all transmitted Classical CAN frames.
        /// </summary>
        public int TxFrameCc {
            get {
                // FD frames are subtracted because the four per-type counters also count them.
                // With 10+0+5+0 sent and 3 FD this gives 12. The sum is unchecked int arithmetic,
                // so counters near int.MaxValue can wrap to a negative total.
                return txFrameStdData + txFrameStdRtr + txFrameExtData + txFrameExtRtr - txFramesFd;
            }
        }

        /// <summary>
        ///     Total number of all received Classical CAN frames.
        /// </summary>
        public int RxFrameCc {
            get {
                // Same derivation as TxFrameCc: the standard and extended totals minus FD frames,
                // with the same unchecked overflow.
                return rxFrameStdData + rxFrameStdRtr + rxFrameExtData + rxFrameExtRtr - rxFramesFd;
            }
        }

        /// <summary>
        ///     Total number of all received CAN FD frames.
        /// </summary>
        public int RxFrameFd {
            get {
                return rxFramesFd;
            }
        }

        /// <summary>
        ///     Total number of all transmitted CAN FD frames.
        /// </summary>
        public int TxFrameFd {
            get {
                return txFramesFd;
            }
        }

        /// <summary>
        ///     Number of received standard Frames with data.
        /// </summary>
        public int RxFrameStdData {
            get {
                return rxFrameStdData;
            }
        }

        /// <summary>
        ///     Number of received standard (11 bit) Remote Transmission Request frames.
        /// </summary>
        public int RxFrameStdRtr {
            get {
                return rxFrameStdRtr;
            }
        }

        /// <summary>
        ///     Number of received extended frames with data.
        /// </summary>
        public int RxFrameExtData {
            get {
                return rxFrameExtData;
            }
        }

        /// <summary>
        ///     Number of received extended (29 bit) Remote TransmissionRequest frames.
        /// </summary>
        public int RxFrameExtRtr {
            get {
                return rxFrameExtRtr;
            }
        }

        /// <summary>
        ///     Number of sent standard data frames.
        /// </summary>
        public int TxFrameStdData {
            get {
                return txFrameStdData;
            }
        }

        /// <summary>
        ///     Number of sent standard (11 bit) remote frames.
        /// </summary>
        public int TxFrameStdRtr {
            get {
                return txFrameStdRtr;
            }
        }

        /// <summary>
        ///     Number of sent extended (29 bit) data frames.
        /// </summary>
        public int TxFrameExtData {
            get {
                return txFrameExtData;
            }
        }

        /// <summary>
        ///     Number of sent extended (29 bit) remote frames.
        /// </summary>
        public int TxFrameExtRtr {
            get {
                return txFrameExtRtr;
            }
        }

        /// <summary>
        ///     Number of overruns in CAN controller or CAN hardware. The FIFO has not been able to hold all frames received.
        /// </summary>
        public int CtrlOverrun {
            get {
                return ctrlOverrun;
            }
        }

        /// <summary>
        ///     Number of FIFO overruns, i.e. FIFO overran, because application read frames not fast enough.
        /// </summary>
        public int FifoOverrun {
            get {
                return fifoOverrun;
            }
        }

        /// <summary>
        ///     Number of error frames indicated by CAN controller (bus-off receiption frames etc.).
        /// </summary>
        public int ErrorFrames {
            get {
                return errorFrames;
            }
        }

        /// <summary>
        ///     Number of frames that have been aborted.
        /// </summary>
        public int AbortedFrames {
            get {
                return abortedFrames;
            }
        }

        /// <summary>
        ///     Number of bytes received (this will only work with time stamp on).
        /// </summary>
        public int RxBytes {
            get {
                return rxBytes;
            }
        }

        /// <summary>
        ///     Number of bytes transmitted (this will only work with time stamp on).
        /// </summary>
        public int TxBytes {
            get {
                return txBytes;
            }
        }

        /// <summary>
        ///     Number of bits received (this will only work with time stamp on).
        /// </summary>
        public long BitCount {
            get {
                return bitCount;
            }
        }

        /// <summary>
        ///     Reports whether this instance contains valid data.
        /// </summary>
        public bool IsValid {
            get {
                return isValid;
            }
        }
    }
}
