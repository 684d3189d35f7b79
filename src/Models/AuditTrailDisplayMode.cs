using System;
using TrackIt.Business.Administration;
using TrackIt.Core.BOM;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Application.Web.TrackItWeb.Models
{
    /// <summary>
    /// Values are powers of two, so modes can be combined as bit flags.
    /// </summary>
    public enum AuditTrailDisplayMode
    {
        Hidden = 1,
        Parent = 2,
        ObjectReference = 4,
        CustomFormat = 8,
        AppendId = 16,
        IgnoreOld = 32,
        Boolean = 64,
    }
}
