/*
 * Exception types for the VNC code. VncException provides the standard constructor set, including
 * the serialization constructor that [Serializable] needs. VncSecurityException derives directly
 * from Exception rather than from VncException, so catching VncException does not catch it. It
 * carries a numeric security result and an optional reason text.
 */
using System;
using System.Runtime.Serialization;


namespace welreTix.RemoteHelper.Vnc
{
    [Serializable]
    public class VncException : Exception
    {
        public VncException() : base()
        {
        }

        public VncException(String message) : base(message)
        {
        }

        public VncException(String message, Exception innerException) : base(message, innerException)
        {
        }

        protected VncException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}

namespace welreTix.RemoteHelper.Vnc
{
    public class VncSecurityException : Exception
    {
        public string Reason { get; protected set; }
        public UInt32 SecurityResult { get; protected set; }

        public VncSecurityException(string message, UInt32 securityResult, string reason = null) : base(message)
        {
            Reason = reason;
            SecurityResult = securityResult;
        }
    }
}
