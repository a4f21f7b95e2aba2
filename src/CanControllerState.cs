namespace Ixnedex.IO.Ntcan {
    using System.Text;

    /// <summary>
    ///     Returns the values of the error counters and the state of the controller.
    /// </summary>
    /// <remarks>
    ///     This class is immutable.
    /// </remarks>
    public class CanControllerState {
        private readonly short rxErrorCounter;
        private readonly short txErrorCounter;
        private readonly byte status;
        private readonly bool isValid;

        /// <summary>
        /// Leaves isValid false and all fields zero; a zero status still casts to some
        /// CanControllerStatus value, so IsValid decides whether ControllerState means anything.
        /// </summary>
        internal CanControllerState() { }

        internal CanControllerState(SafeNativeMethods.CAN_CTRL_STATE ctrlState) {
            isValid = true;
            // REC and TEC are copied as raw shorts without masking, unlike the bus statistic
            // counters.
            rxErrorCounter = ctrlState.Rec;
            txErrorCounter = ctrlState.Tec;
            status = ctrlState.Status;
        }

        /// <summary>
        ///     Returns the value of the REC register in the CAN controller.
        /// </summary>
        public short ReceiveErrorCounter {
            get {
                return rxErrorCounter;
            }
        }

        /// <summary>
        ///     Returns the value of the TEC register in the CAN controller.
        /// </summary>
        public short TransmitErrorCounter {
            get {
                return txErrorCounter;
            }
        }

        /// <summary>
        ///     Returns the state of the CAN controller. In extension to the states of the CAN controller defined by
        ///     ISO-11898 the two states “hardware disconnected” and “initialized” is defined.
        /// </summary>
        public CanControllerStatus ControllerState {
            get {
                // The raw byte is cast without range checking, so a status the enum does not
                // define comes out as an unnamed numeric value.
                return (CanControllerStatus)status;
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

        public override string ToString() {
            var sb = new StringBuilder(80);
            // An invalid instance prints a fixed message instead of its zero counters, so log
            // output is not mistaken for a real error-free state.
            if(isValid) {
                sb.AppendFormat(
                    "State: {0}, REC: {1}, TEC: {2} ",
                    (CanControllerStatus)status,
                    rxErrorCounter,
                    txErrorCounter);
            } else {
                sb.Append("Invalid diagnostic data !");
            }

            return sb.ToString();
        }
    }
}
