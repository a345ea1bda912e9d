using System;
using System.Runtime.ExceptionServices;

namespace welreTix.netcore.Data
{
    internal static class ExceptionHelpers
    {
        /// <summary>
        /// Wraps the exception in an <see cref="ExceptionDispatchInfo"/> and throws it.
        /// This preserves the original stack trace information.
        /// </summary>
        public static Exception PrepareForRethrow(Exception exception)
        {
            ExceptionDispatchInfo.Capture(exception).Throw();
            // Unreachable, because Throw never returns; it lets callers write "throw
            // PrepareForRethrow(ex)" so the compiler sees the path end.
            return exception;
        }
    }
}
