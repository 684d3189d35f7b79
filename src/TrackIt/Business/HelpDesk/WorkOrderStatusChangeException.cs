using System;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Business.HelpDesk
{
    /// <summary>
    /// A status change that could not be made; the code tells why.
    /// </summary>
    [Serializable]
    public class WorkOrderStatusChangeException : HelpDeskException
    {
        public WorkOrderStatusChangeException(HelpDeskErrorCode errorCode, params object[] args)
            : base(errorCode, args)
        {
        }
    }
}
