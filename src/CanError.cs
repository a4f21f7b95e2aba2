// CanError.cs
// Evaluates the error code

using System;
using System.IO;

namespace Ixnedex.IO.Ntcan
{
    /// <summary>
    /// Class evaluates the error codes.
    /// </summary>
    sealed class CanError
    {
        private CanError()
        {
        }

        /// <summary>
        /// This method evaluates the Canlib return value,
        /// which means it returns true if an error occured.
        /// </summary>
        /// <returns>true, if the error code means that the operation failed.</returns>
        internal static bool IsError(CanErrorCode error)
        {
            return (CanErrorCode.Success != error);
        }

        /// <summary>
        /// This method evaluates the Canlib return value,
        /// which means it returns true if no error occured.
        /// </summary>
        /// <returns>true, if the error code means that the operation was successful.</returns>
        internal static bool IsSuccess(CanErrorCode error)
        {
            return (CanErrorCode.Success == error);
        }

        /// <summary>
        /// This method evaluates the Canlib return value,
        /// concerning on the given Api identifier and throws the 
        /// appropriate exceptions if occured.
        /// </summary>
        internal static void ThrowException(CanErrorCode error)
        {
            // Common driver errors map to standard .NET exceptions; every other code, Success
            // included, becomes a CanPortException carrying the code.
            switch (error)
            {
                case CanErrorCode.NetNotFound:
                    throw new IOException("Invalid logical CAN port number");

                case CanErrorCode.InvalidHandle:
                    throw new InvalidOperationException("Invalid handle or CAN port not open");

                case CanErrorCode.NotImplemented:
                    throw new NotImplementedException("Method not implemented");

                case CanErrorCode.NotSupported:
                    throw new NotSupportedException("Method not supported");

                case CanErrorCode.HandleForcedClose:
                    throw new ObjectDisposedException("Handle closed");

                case CanErrorCode.OperationAborted:
                    throw new IOException("Operation aborted");

                case CanErrorCode.WrongDeviceState:
                    throw new IOException("Wrong device state or device removed");

                default :
                    // A null format provider uses the current culture.
                    throw new CanPortException(String.Format(null, "ErrorCode {0}", error), error);
            } // switch
        } // ThrowException ()
    } //Class CanError
} // namespace Ixnedex.IO.Ntcan
