using System;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Business.Library
{
    /// <summary>
    /// An error of the library: a broken rule or a lock that could not be taken or released.
    /// </summary>
    [Serializable]
    public class LibraryException : TrackItException
    {
        public LibraryException(ErrorCode errorCode, params object[] args)
            : base(errorCode, args)
        {
        }
    }
}
