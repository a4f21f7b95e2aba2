namespace Ixnedex.IO.Ntcan
{
	using System;
	using System.Collections;


	/// <summary>
	/// Contrary to all the other .NET nomenclature, this class is less about what the name suggests, which is a class with "information" about a particular port
	/// but provides more functionality. Since it handles a lot of details of the .NET CAN API, I did not want to make what are supposed to be easy-to-use
	/// classes even more complicated.
	/// </summary>
	public class CanPortInfo : ICloneable
	{
		/// <summary>
		/// Filled by the constructors from one canStatus call; it stays default when that call
		/// fails, and the properties that read it then report zeros.
		/// </summary>
		internal readonly SafeNativeMethods.CAN_IF_STATUS status;
		/// <summary>
		/// Only meaningful when isNtcanInfoValid is true; otherwise its build-info strings are set
		/// to "N/A" and the other fields stay default.
		/// </summary>
		internal readonly SafeNativeMethods.NTCAN_INFO info;
		/// <summary>
		/// Left at zero, not -1, when the status query fails, because every assignment sits inside
		/// the success branch.
		/// </summary>
		internal readonly int myNetNo;
		internal readonly int serial; // serial number as specified by user

		/// <summary>
		/// isValid means canStatus succeeded; isNtcanInfoValid means canGetInfo also succeeded, and
		/// it is only ever set by the private constructor.
		/// </summary>
		internal readonly bool isValid, isNtcanInfoValid;

		/// <summary>
		/// If there was an error reading the timestamp frequency this will contain this value.
		/// </summary>
		public const long InvalidTimestampFrequency = -1;

		// Timestamp frequency retrieved from NTCAN.  Might be internationalized, override me below
		internal readonly long timestampFrequency = -1;

		/// <summary>
		/// If there was an error reading the controller frequency, this constant will contain this value.
		/// </summary>
		public const int InvalidControllerFrequency = -1;

		// Communication controller frequency retrieved from NTCAN
		internal readonly int controllerFrequency = -1;

		/// <summary>
		/// Used by Ports, which owns canHnd and closes it after this returns, so the handle must
		/// not be kept beyond construction.
		/// </summary>
		CanPortInfo(int netNo, IntPtr canHnd)
		{
            // Every later query depends on this one; if it fails, all fields keep their defaults
            // and isValid stays false.
            if (CanError.IsSuccess(SafeNativeMethods.canStatus(canHnd, out status)))
            {
                myNetNo = netNo;
                isValid = true;
                SafeNativeMethods.CAN_BITRATE_DETAILS specifiedBitrate;

                // One unmanaged buffer sized for a long is reused by both ioctls; the serial reads
                // only its first four bytes and the timestamp frequency reads all eight.
                IntPtr singleLongParam = System.Runtime.InteropServices.Marshal.AllocHGlobal(
                    System.Runtime.InteropServices.Marshal.SizeOf(typeof(long)));

                // On failure serial stays 0, which SerialString renders as "N/A".
                if (CanError.IsSuccess(SafeNativeMethods.canIoctl(canHnd, (UInt32)IoctlCmd.NTCAN_IOCTL_GET_SERIAL, singleLongParam)))
                {
                    serial = System.Runtime.InteropServices.Marshal.ReadInt32(singleLongParam);
                }

                // On failure timestampFrequency keeps its initializer, InvalidTimestampFrequency.
                if (CanError.IsSuccess(SafeNativeMethods.canIoctl(canHnd, (UInt32)IoctlCmd.NTCAN_IOCTL_GET_TIMESTAMP_FREQ, singleLongParam)))
                {
                    timestampFrequency = System.Runtime.InteropServices.Marshal.ReadInt64(singleLongParam);
                }

                // Only the clock field of the bitrate details is kept; on failure
                // controllerFrequency stays InvalidControllerFrequency.
                if (CanError.IsSuccess(SafeNativeMethods.canGetBaudrateDetails(canHnd, (UInt32)IoctlCmd.NTCAN_IOCTL_GET_BITRATE_DETAILS, out specifiedBitrate)))
                {
                    controllerFrequency = specifiedBitrate.Clock;
                }

                if (CanError.IsSuccess(SafeNativeMethods.canGetInfo(canHnd, (UInt32)IoctlCmd.NTCAN_IOCTL_GET_INFO, out info)))
                {
                    isNtcanInfoValid = true;
                }
                else
                {
                    // Gives DriverBuildInfo and LibraryBuildInfo readable text instead of null
                    // when the extended info is unavailable.
                    info.DriverBuildInfo = info.LibBuildInfo = "N/A";
                }

                // The buffer is freed only on this path; an exception thrown between allocation
                // and here would leak it.
                System.Runtime.InteropServices.Marshal.FreeHGlobal(singleLongParam);
            }
		}


		/// <summary>
		/// The .NET class that provided a whole lot of information pertaining to a port.
		/// </summary>
		/// <param name="port">The port to collect the information about.  Must not be <see langword="null"/></param>
		public CanPortInfo(CanPort port)
		{
            if (port == null)
            {
                throw new System.ArgumentNullException(nameof(port));
            }

            // This overload queries only status, serial and timestamp frequency, so
            // ControllerFrequency stays invalid, isNtcanInfoValid stays false, and properties read
            // from info return defaults.
            if (CanError.IsSuccess(SafeNativeMethods.canStatus(port.handle, out status)))
            {
                // update my member in case somebody queries it
                myNetNo = port.NetNo;
                isValid = true;
                
                IntPtr singleLongParam = System.Runtime.InteropServices.Marshal.AllocHGlobal(
                    System.Runtime.InteropServices.Marshal.SizeOf(typeof(long)));

                if (CanError.IsSuccess(SafeNativeMethods.canIoctl(port.handle, (UInt32)IoctlCmd.NTCAN_IOCTL_GET_SERIAL, singleLongParam)))
                {
                    serial = System.Runtime.InteropServices.Marshal.ReadInt32(singleLongParam);
                }

                if (CanError.IsSuccess(SafeNativeMethods.canIoctl(port.handle, (UInt32)IoctlCmd.NTCAN_IOCTL_GET_TIMESTAMP_FREQ, singleLongParam)))
                {
                    timestampFrequency = System.Runtime.InteropServices.Marshal.ReadInt64(singleLongParam);
                }

                // Releases the buffer allocated above; it is not freed if anything in between
                // throws.
                System.Runtime.InteropServices.Marshal.FreeHGlobal(singleLongParam);
            }
		}


		/// <summary>
		/// This property gets an unsorted list of Info-objects for all available CAN-ports.
		/// </summary>
		/// <value>An ArrayList of objects of type CanPortInfo with the information about each port.</value>
		public static ArrayList Ports
		{
			get
			{
				// Capacity matches the 256 net numbers probed, so Add never reallocates.
				ArrayList allPorts = new ArrayList(256);
				// Probes every net number 0..255 by trying to open it; absent nets simply fail to
				// open and are skipped.
				for (int i = 0; i < 256; ++i)
				{
					// Try to open the device. If successfully opened, create a new
					// CanPortInfo object and get information about this device.
                    if (!CanError.IsError(SafeNativeMethods.canOpen(i, 0u, 2, 2, 100, 100, out IntPtr canHnd)))
                    {
                        // The object is built while the handle is still open, because its
                        // constructor queries the device through it.
                        allPorts.Add(new CanPortInfo(i, canHnd));

                        // Close immediately since all we needed to do was retrieving some information about
                        // this port that didn't really need it to be open (and no sense in tying up resources).
                        // Failure in closing would mean something has gone seriously wrong, but for now
                        // we don't have to handle that case.
                        SafeNativeMethods.canClose(canHnd);
                    }
				}

				// Trim the size so that there are no unused items.
				allPorts.TrimToSize();

				// Make a read-only wrapper around our array so users can't modify it
				return ArrayList.ReadOnly(allPorts);
			}
		}


		/// <summary>
		/// This method checks if a CAN port is present without having to open it.
		/// </summary>
		/// <param name="netNo">Number of the port to check [0..255].</param>
		/// <param name="capability">
		/// If provided, it will also check if the port has certain capabilities.  If the port is present but at least one given capability is not supported,
		/// this method returns <see langword="false"/>
		/// </param>
		/// <returns><see langword="true"/> if port is available on the system and supports the desired feature.</returns>
		public static bool IsPresent(int netNo, CanPortFeatures capability = 0)
		{
            // Stays zero if both info queries fail, so any non-zero capability request then yields
            // false.
            uint features = 0;
            bool present = false;

            // Open temporary port just to make sure it's actually alive
            if (CanError.IsSuccess(SafeNativeMethods.canOpen(netNo, 0u, 2, 2, 100, 100, out IntPtr canHnd)))
            {
                // A zero capability means presence alone is asked for, so the feature queries are
                // skipped.
                if (capability != 0)
                {
                    // Prefers the extended info's feature mask and falls back to the board status
                    // mask when that call fails.
                    if (CanError.IsSuccess(SafeNativeMethods.canGetInfo(
                        canHnd, (UInt32)IoctlCmd.NTCAN_IOCTL_GET_INFO, out SafeNativeMethods.NTCAN_INFO ntcaninfo)))
                    {
                        features = ntcaninfo.Features;
                    }
                    else
                    {
                        // Older version, means we have to use the old way of doing things
                        if (CanError.IsSuccess(SafeNativeMethods.canStatus(canHnd, out SafeNativeMethods.CAN_IF_STATUS cif_status)))
                        {
                            features = cif_status.BoardFeatures;
                        }
                    }

                    // All requested bits must be set, not just one. For example, requesting 0x3
                    // against features 0x1 gives 0x1, which is not 0x3, so the result is false.
                    if ((features & (uint)capability) == (uint)capability)
                    {
                        present = true;
                    }
                }
                else
                {
                    present = true;
                }

                // Closed on every path that opened it, so the probe leaves the port free.
                SafeNativeMethods.canClose(canHnd);
            }

            return present;
		}


		/// <summary>
		/// Converts the CAN encoding of the version to one usable by .NET libraries
		/// </summary>
		/// <returns></returns>
		private static System.Version IxnedexToNetVersion(ushort version)
		{
			// There's less if NET needs to do to extract each fields if all you need
			// to do to extract the V_1st is shift by 12 to the right and then mask the
			// remaining bits.  If you don't shift and instead do the masking and then shift,
			// NET does the same thing twice, once for masking and then for shifting.
			return new System.Version((version >> 12) & 0x000F, (version >> 8) & 0x000F, version & 0x00FF);
		}


		/// <summary>
		/// Converts a version in CAN encoding into a human-readable string
		/// </summary>
		/// <returns></returns>
		private static string VersionString(ushort version)
		{
			// Major and minor are single hex digits, and the third field is two hex digits. For
			// example, 0x1203 becomes "1.2.03". The Version conversion above uses the same fields,
			// but as integers.
			return ((version >> 12) & 0x000F).ToString("X1")
				+ "." + ((version >> 8) & 0x000F).ToString("X1")
				+ "." + (version & 0x00FF).ToString("X2");
		}


		/// <summary>
		/// Converts an .ixnedex serial number into a human-readable string
		/// </summary>
		/// <param name="serial">The serial number</param>
		/// <param name="hexadecimal">If <see langword="true"/> the string will be encode it in hexadecimal digits rather than decimal base</param>
		/// <returns>The string encoding of the serial number</returns>
		public static string SerialString(int serial, bool hexadecimal = true)
		{
			// Zero is erroneous
			if (serial == 0)
			{
				return "N/A";
			}

			// Each of the top two nibbles selects a letter offset from 'A', so 0..15 maps to
			// 'A'..'P'.
			char serialL = 'A';
			char serialH = 'A';

			// extract higher 8 bits, letter 1
			serialL += (char)((serial >> 28) & 0x0F);
			serialH += (char)((serial >> 24) & 0x0F);

			string front = serialL.ToString() + serialH;
			// The low 24 bits form the numeric part. For example, 0x01000010 gives "AB000010" in
			// hex, and with decimal the D6 format pads to at least six digits, so large values
			// print wider.
			int back = serial & 0x00FFFFFF;
			return front + back.ToString(hexadecimal ? "X6" : "D6");
		}


		/// <summary>
		/// Returns the net number selectable with the canOpen() API function.
		/// </summary>
		/// <value>The net number as an integral value in the range 1..255. A value of -1 means the net number is unassigned.
		/// </value>
		public int NetNo => myNetNo;


		/// <summary>
		/// Returns the base NET number, i.e. the first port (net number) on this board.
		/// </summary>
		/// <value>An integral value in the range 0..255.  If data is not available, <see langword="-1"/> is returned.</value>
		public int BaseNetNo
		{
			get
			{
                // BaseNet exists only in the extended info, so -1 marks that it could not be read.
                return isNtcanInfoValid ? info.BaseNet : -1;
			}
		}


		/// <summary>
		/// Returns the number of available NET ports on this board.
		/// </summary>
		/// <value>An integral value in the range 0..255.  If data not available, <see langword="-1"/> is returned.</value>
		public int NumPorts
		{
			get
			{
                return isNtcanInfoValid ? info.NumPorts: -1;
			}
		}


		/// <summary>
		/// This property gets the board identifier information as a string.
		/// </summary>
		/// <value>The boards identifier as a string.</value>
		public string BoardId => isNtcanInfoValid ? info.BoardId : status.BoardId;


		/// <summary>
		/// This property gets the boards hardware version information.
		/// </summary>
		/// <value>Version object class with the version information.</value>
		public Version HardwareVersion => IxnedexToNetVersion(status.HardwareVersion);


		/// <summary>
		/// This property gets the boards firmware version information.
		/// </summary>
		/// <value>Version object class with the version information.</value>
		public Version FirmwareVersion => IxnedexToNetVersion(status.FirmwareVersion);

		/// <summary>
		/// This property gets the boards firmware2 version information.
		/// </summary>
		/// <value>Version object class with the version information.</value>
		public Version FirmwareVersion2 => IxnedexToNetVersion(info.FirmwareVersion2);


		/// <summary>
		/// This property gets the driver version information.
		/// </summary>
		/// <value>Version object class with the version information.</value>
		public Version DriverVersion => IxnedexToNetVersion(status.DriverVersion);


		/// <summary>
		/// This property gets the NTCAN-API version information.
		/// </summary>
		/// <value>Version object class with the version information.</value>
		public Version NtcanVersion => IxnedexToNetVersion(status.DllVersion);


		/// <summary>
		/// A bitmask that describes the boards features.
		/// </summary>
		public CanPortFeatures Features => (CanPortFeatures) (isNtcanInfoValid ? info.Features : status.BoardFeatures);


		/// <summary>
		/// This property gets the boards serial.
		/// </summary>
		/// <value>The integral serial number.</value>
		public int Serial => serial;


		/// <summary>
		/// This is a bitfield with the boards status codes.
		/// </summary>
		public int HardwareStatus => (int)(status.BoardStatus & 0x0000FFFF);


		/// <summary>
		/// This property gets the board timestamp frequency in Hz.
		/// </summary>
		/// <value>Unsigned value with the frequency. <see cref="InvalidTimestampFrequency"/> is returned if an error is encountered while querying this feature.</value>
		public long TimestampFrequency => timestampFrequency;


		/// <summary>
		/// This property gets the CAN controller type as an enum type value.
		/// </summary>
		/// <value>The enum value with the controller type information.
		/// <see cref="CanControllerType.Undefined"/> is returned if an error is encountered while querying this feature.
		/// </value>
		public CanControllerType ControllerType => (CanControllerType)(byte)((status.BoardStatus >> 24) & 0x000000FF);


		/// <summary>
		/// This property gets the transceiver type.
		/// </summary>
		/// <value>The enum value with the transceiver type information.
		/// <see cref="CanTransceiverType.Undefined"/> is returned if an error is encountered while querying this feature.
		/// </value>
		public CanTransceiverType TransceiverType => (CanTransceiverType)info.TransceiverType;


		/// <summary>This property gets the current CAN communication controller frequency.</summary>
		/// <value>Freqquency in Hz objects.
		/// <see cref="InvalidControllerFrequency"/> is returned if an error is encountered while querying this feature.
		/// </value>
		public int ControllerFrequency => controllerFrequency;


		/// <summary>This property gets driver compile and build information as a string.</summary>
		/// <value>The driver build information as <see langword="String"/>.</value>
		public string DriverBuildInfo => info.DriverBuildInfo;


		/// <summary>
		/// This property gets library compile and build information as a string.
		/// </summary>
		/// <value>The library build information as <see langword="String"/>.</value>
		public string LibraryBuildInfo => info.LibBuildInfo;


		/// <summary>
		/// Returns the current open handle for the port.
		/// </summary>
		/// <value>An NTCAN open handle for that port or -1 if the port is not open.</value>
		public int OpenHandle => info.OpenHandle;


		/// <summary>
		/// Returns the driver's Software timestamp frequency.
		/// </summary>
		/// <value>An unsigned int for the timestamp frequency in Hz or -1 for errors.</value>
		public long SwTimestampFrequency => (long)info.SwTimestampFrequency;


		/// <summary>
		/// This method gets valid flag info.
		/// </summary>
		/// <value>True if the information is valid, false if not.</value>
		public bool IsValid => isValid;


		/// <summary>
		/// Clones the information.
		/// </summary>
		/// <returns>The cloned object.</returns>
		public object Clone() => MemberwiseClone();
        
        /// <summary>
        /// This method shows the information in a human readable way.
        /// </summary>
        /// <returns>The string illustrating the information.</returns>
        public override string ToString() => "Net " + myNetNo.ToString() +
                " -- ID: " + status.BoardId +
                " Drv: " + VersionString(status.DriverVersion) +
                " Dll: " + VersionString(status.DllVersion) +
                " HW: " + VersionString(status.HardwareVersion) +
                " FW: " + VersionString(status.FirmwareVersion) +
                " / " + VersionString(info.FirmwareVersion2) +
                " .NET: " + typeof(CanPortInfo).Assembly.GetName().Version;


        /// <summary>
        /// Can be used in cases where there are multiple ports open, and one is trying to deal generically with the port without
        /// checking for features in order to safely dispatch the task on the right port.  It is a convenience wrapper as an alternative
        /// to manually querying for the device version to check for support of a given feature.
        /// </summary>
        /// <param name="feature">What feature to check for</param>
        /// <returns><see langword="true"/> if port supports queried feature and a actually open, <see langword="false"/> otherwise.</returns>
        public bool IsSupported(CanPortFeatures feature)
        {
            if (isNtcanInfoValid)
            {
                // Same all-bits-present rule as IsPresent, checked against the extended mask when
                // available, otherwise the status mask.
                return ((uint)info.Features & (uint)feature) == (uint)feature;
            }

            return (status.BoardFeatures & (int)feature) == (int)feature;
        }
	}
}
