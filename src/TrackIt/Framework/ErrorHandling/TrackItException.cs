using System;

namespace TrackIt.Framework.ErrorHandling
{
    /// <summary>
    /// An error of the program with its code; the message is the code's message formatted with
    /// the arguments.
    /// </summary>
    public class TrackItException : Exception
    {
        public TrackItException(ErrorCode errorCode, params object[] args)
            : this(null, errorCode, args)
        {
        }

        public TrackItException(Exception innerException, ErrorCode errorCode, params object[] args)
            : base(errorCode.FormatMessage(args), innerException)
        {
            ErrorCode = errorCode;
            Arguments = args;
        }

        public ErrorCode ErrorCode { get; private set; }

        public object[] Arguments { get; private set; }

        /// <summary>
        /// Gets the message argument at the index, such as the holder of a lock.
        /// </summary>
        public T GetParameter<T>(int index)
        {
            return (T)Arguments[index];
        }
    }
}
