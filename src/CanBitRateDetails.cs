/*
 * Holds a read-only snapshot of bit-timing details that the internal constructor copies from a
 * native details structure. Values are copied only when the native validity field is zero;
 * otherwise every field keeps its default and IsValid is false. Data-phase fields are filled only
 * when the native baud equals the CAN FD marker, and ToString picks a one-line or two-line form
 * depending on whether the data-phase rate is zero.
 */
using System;
using System.Text;

namespace Ixnedex.IO.Ntcan
{
    public class CanBitRateDetails
    {
        int bitRateN;
        int bitRateD;
        int clock;
        int error;
        int flags;
        Byte ctrlType;
        Byte tseg1N, tseg1D;
        Byte tseg2N, tseg2D;
        Byte sjwN, sjwD;
        bool isValid;

        /// <summary>
        /// Leaves every field at its default, so IsValid reads false.
        /// </summary>
        internal CanBitRateDetails()
        {
        }

        internal CanBitRateDetails(SafeNativeMethods.CAN_BITRATE_DETAILS details)
        {
            // A nonzero validity code leaves the object empty and invalid.
            if (0 == details.Validity)
            {
                this.isValid = true;
                this.bitRateN = details.RateN;
                this.clock = details.Clock;
                this.error = details.Error;
                this.flags = details.Flags;
                this.ctrlType = details.Type;
                this.tseg1N = details.TqPreSpN;
                this.tseg2N = details.TqPostSpN;
                this.sjwN = details.SjwN;
                // Only the CanFdBitrate marker carries data-phase timing; any other baud zeroes
                // those fields, so BitRateData reads 0 and ToString uses the single-rate form.
                if (CanBitRate.CanFdBitrate == details.Baud)
                {
                    this.bitRateD = details.RateD;
                    this.tseg1D = details.TqPreSpD;
                    this.tseg2D = details.TqPostSpD;
                    this.sjwD = details.SjwD;
                }
                else
                {
                    this.bitRateD = 0;
                    this.tseg1D = 0;
                    this.tseg2D = 0;
                    this.sjwD = 0;
                }
            }
        } // CanBitRateDetails()

        public Boolean IsValid
        {
            get { return this.isValid; }
        } // IsValid

        public int BitRate 
        {
            get { return this.bitRateN; }
        } // BitRate

        public int Clock
        {
            get { return this.clock; }
        } // Clock

        public int Error
        {
            get { return this.error; }
        } // Error

        public int Flags
        {
            get { return this.flags; }
        } // Flags

        /// <summary>
        /// The native type byte is cast to the enum without a range check, so an unknown number
        /// comes through as an undefined enum value.
        /// </summary>
        public CanControllerType CtrlType
        {
            get { return (CanControllerType) this.ctrlType; }
        } // CtrlType

        public Byte Tseg1
        {
            get { return this.tseg1N; }
        } // Tseg1

        public Byte Tseg2
        {
            get { return this.tseg2N; }
        } // Tseg2

        public Byte Sjw
        {
            get { return this.sjwN; }
        } // Sjw

        public int BitRateData
        {
            get { return this.bitRateD; }
        } // BitRateData

        public Byte Tseg1Data
        {
            get { return this.tseg1D; }
        } // Tseg1Data

        public Byte Tseg2Data
        {
            get { return this.tseg2D; }
        } // Tseg2Data

        public Byte SjwData
        {
            get { return this.sjwD; }
        } // SjwData

        public override String ToString()
        {
            StringBuilder sb = new StringBuilder(80);

            if (this.isValid)
            {
                // The rate is split into thousands and remainder, e.g. 500000 prints as 500.0
                // KBit/s; the error percentage appears only in this single-rate form.
                if (this.bitRateD == 0)
                {
                    sb.AppendFormat("{0}.{1} KBit/s with TSEG1 = {2}, TSEG2 = {3}, SJW = {4}, Error = {5}%",
                                    this.bitRateN / 1000, this.bitRateN % 1000, 
                                    this.tseg1N, this.tseg2N, this.sjwN, this.error);
                }
                else
                {
                    // The two phases are separated by a newline character, and the error field is
                    // not printed in this form.
                    sb.AppendFormat("Nominal   : {0}.{1} KBit/s with TSEG1 = {2}, TSEG2 = {3}, SJW = {4}\n",
                                        this.bitRateN / 1000, this.bitRateN % 1000, 
                                        this.tseg1N, this.tseg2N, this.sjwN);
                    sb.AppendFormat("Data Phase: {0}.{1} KBit/s with TSEG1 = {2}, TSEG2 = {3}, SJW = {4}",
                                    this.bitRateD / 1000, this.bitRateD % 1000,
                                    this.tseg1D, this.tseg2D, this.sjwD);
                }
            }
            else
            {
                sb.Append("Bit rate details invalid");
            }
            return sb.ToString();
        } // ToString()
    } // class CanBitRateDetails
} // namespace Ixnedex.IO.Ntcan
