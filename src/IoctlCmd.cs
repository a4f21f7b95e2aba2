/*
 * Gives integer codes for native ioctl commands as an internal int-backed enum, so code in this
 * namespace can name a command instead of passing a raw number; every member has an explicit
 * value.
 */
namespace Ixnedex.IO.Ntcan
{
    /// <summary>
    /// Native ioctl commands
    /// </summary>
    internal enum IoctlCmd
    {
        /// <summary>
        /// Values are set by hand and are not contiguous, so reordering members changes nothing,
        /// but renumbering one changes the integer that member stands for.
        /// </summary>
        NTCAN_IOCTL_FLUSH_RX_FIFO = 1,
        NTCAN_IOCTL_GET_RX_MSG_COUNT = 2,
        NTCAN_IOCTL_GET_RX_TIMEOUT = 3,
        NTCAN_IOCTL_GET_TX_TIMEOUT = 4,
        NTCAN_IOCTL_SET_20B_HND_FILTER = 5,
        NTCAN_IOCTL_GET_SERIAL = 6,
        NTCAN_IOCTL_GET_TIMESTAMP_FREQ = 7,
        NTCAN_IOCTL_GET_TIMESTAMP = 8,
        NTCAN_IOCTL_ABORT_RX = 9,
        NTCAN_IOCTL_ABORT_TX = 10,
        NTCAN_IOCTL_SET_RX_TIMEOUT = 11,
        NTCAN_IOCTL_SET_TX_TIMEOUT = 12,
        NTCAN_IOCTL_TX_OBJ_CREATE = 13,
        NTCAN_IOCTL_TX_OBJ_AUTOANSWER_ON = 14,
        NTCAN_IOCTL_TX_OBJ_AUTOANSWER_OFF = 15,
        NTCAN_IOCTL_TX_OBJ_UPDATE = 16,
        NTCAN_IOCTL_TX_OBJ_DESTROY = 17,
        NTCAN_IOCTL_TX_OBJ_DESTROY_X = 18,
        NTCAN_IOCTL_TX_OBJ_SCHEDULE_START = 19,
        NTCAN_IOCTL_TX_OBJ_SCHEDULE_STOP = 20,
        NTCAN_IOCTL_TX_OBJ_SCHEDULE = 21,
        NTCAN_IOCTL_SET_BUSLOAD_INTERVAL = 22,
        NTCAN_IOCTL_GET_BUSLOAD_INTERVAL = 23,
        NTCAN_IOCTL_GET_BUS_STATISTIC = 24,
        NTCAN_IOCTL_GET_CTRL_STATUS = 25,
        NTCAN_IOCTL_GET_BITRATE_DETAILS = 26,
        NTCAN_IOCTL_GET_NATIVE_HANDLE = 27,
        NTCAN_IOCTL_SET_HND_FILTER = 28,
        NTCAN_IOCTL_GET_INFO = 29,
        NTCAN_IOCTL_TX_OBJ_CREATE_X = 30,
        NTCAN_IOCTL_TX_OBJ_UPDATE_X = 31,
        NTCAN_IOCTL_EEI_CREATE = 32,
        NTCAN_IOCTL_EEI_DESTROY = 33,
        NTCAN_IOCTL_EEI_STATUS = 34,
        NTCAN_IOCTL_EEI_CONFIGURE = 35,
        NTCAN_IOCTL_EEI_START = 36,
        NTCAN_IOCTL_EEI_STOP = 37,
        NTCAN_IOCTL_EEI_TRIGGER_NOW = 38,
        /// <summary>
        /// Codes jump from 38 to 48 here; a member added without a value takes the previous value
        /// plus one, so one placed after NTCAN_IOCTL_SET_TX_TS_WIN would get 49 and duplicate
        /// NTCAN_IOCTL_GET_TX_TS_WIN.
        /// </summary>
        NTCAN_IOCTL_SET_TX_TS_WIN = 48,
        NTCAN_IOCTL_GET_TX_TS_WIN = 49,
        NTCAN_IOCTL_SET_TX_TS_TIMEOUT = 50,
        NTCAN_IOCTL_GET_TX_TS_TIMEOUT = 51,
        NTCAN_IOCTL_GET_TX_MSG_COUNT = 52,
        /// <summary>
        /// Codes jump again, from 52 to 64.
        /// </summary>
        NTCAN_IOCTL_GET_FD_TDC = 64,
        NTCAN_IOCTL_SET_FD_TDC = 65
    };
}
