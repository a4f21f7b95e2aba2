// CanPortException.cs
// Exception raised by an CAN port.

using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Ixnedex.IO.Ntcan
{
    /// <summary>
    /// The exception that is thrown when a CAN port error occurs.
    /// </summary>
    [Serializable]
    public class CanPortException : SystemException
    {
        /// <summary>
        /// The error code is not serialized, so a deserialized exception reports the default code.
        /// </summary>
        [NonSerialized]
        private CanErrorCode errorCode;
        
        // Constructors
        public CanPortException(): base("A CAN Exception has occurred.")
        {
        }

        public CanPortException(String message): base (message)
        {
        }

        public CanPortException(String message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Used when a driver error code has no dedicated .NET exception type.
        /// </summary>
        internal CanPortException(String message, CanErrorCode errorCode) : base(message)
        {
            this.errorCode = errorCode;
        }

        protected CanPortException(SerializationInfo info, StreamingContext context)
          : base(info, context) {}

        public CanErrorCode ErrorCode 
        {
            get { return errorCode; }
        } // ErrorCode
    } // class CanPortException
} // namespace Ixnedex.IO.Ntcan
