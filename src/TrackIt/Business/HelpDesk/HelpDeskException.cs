using System;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Business.HelpDesk
{
    /// <summary>
    /// An error of the help desk business service, with its code.
    /// </summary>
    [Serializable]
    public class HelpDeskException : TrackItException
    {
        public HelpDeskException(ErrorCode errorCode, params object[] args)
            : base(errorCode, args)
        {
        }
    }
}
