/*
 * Lists audit trail display options whose values are distinct powers of two, from 1 to 4096, so
 * each one takes its own bit and several can be combined with bitwise OR.
 */
using System;
using TrackIt.Business.Administration;
using TrackIt.Core.BOM;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Application.Web.TrackItWeb.Models
{
    public enum AuditTrailDisplayMode
    {
        Hidden = 1,
        Parent = 2,
        ObjectReference = 4,
        CustomFormat = 8,
        AppendId = 16,
        IgnoreOld = 32,
        Boolean = 64,
        IssueDescription = 128,
        Resolution = 256,
        TechnicianNote = 512,
        AssignedTechnicianChanged = 1024,
        AssignedTechnicianActivity = 2048,
        AutoLog = 4096,
    }
}
