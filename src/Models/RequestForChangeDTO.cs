using System;
using System.Linq;
using System.Web;
using TrackIt.Business.ChangeManagement;
using TrackIt.Business.HelpDesk;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.ChangeManagement;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Localization;
using TrackIt.Core.Security;
using TrackIt.Application.Web.TrackItWeb.Models.Common;

namespace TrackIt.Application.Web.TrackItWeb.Models
{
  public class RequestForChangeDTO
  { 
    /// <summary>
    /// The id of the request for change
    /// </summary>
    public int Id { get; private set; }

    /// <summary>
    /// The name of the policy used to handle this change
    /// </summary>
    public string PolicyName { get; private set; }

    private DateTime? _dueDate;
    public DateTime? DueDate { get 
    { 
      // Stored values are converted to local time on every read; null passes through unchanged.
      return ( _dueDate == null ) ? _dueDate : _dueDate.Value.ToLocalTime();
    } 
    private set { _dueDate = value; }}

    private DateTime? _finalDecisionDate;
    public DateTime? FinalDecisionDate { get 
    { 
      // Same local-time conversion as the due date.
      return ( _finalDecisionDate == null ) ? _finalDecisionDate : _finalDecisionDate.Value.ToLocalTime();
    } 
    private set { _finalDecisionDate = value; }}

	  /// <summary>
    /// The localized representation of the approval workflow type.
    /// </summary>
    public string LocalizedApprovalWorkflow { get; private set; }

    /// <summary>
    /// The localized representation of the RFC status.
    /// </summary>
    public string LocalizedStatus { get; private set; }

    /// <summary>
    /// A collection of decisions pertaining to this RequestForChange.
    /// </summary>
    public DecisionDTOCollection Decisions { get; private set; }

    /// <summary>
    /// The status of the request for change
    /// </summary>
    public RequestForChangeStatusType Status { get; private set; }

    /// <summary>
    /// The approval workflow associated with this RFC
    /// </summary>
    public ApprovalWorkflowType ApprovalWorkflow { get; set; }

    /// <summary>
    /// An indicator as to whether or not a decision has been made
    /// </summary>
    public bool IsDecided { get; private set; }   
 
    /// <summary>
    /// Returns a WorkOrder Id, if any
    /// </summary>
    public int WorkOrderId { get; private set; }

    public string WorkOrderSummary { get; private set; }

    /// <summary>
    /// Return the number of approvals required for this RFC
    /// </summary>
    public int RequiredNumberOfApprovals { get; private set; }

    #region Constructors

    public RequestForChangeDTO()
    {
    }

    /// <summary>
    /// Creates the transfer object from a request for change
    /// </summary>
    /// <param name="credentials">The credentials used to read the work order</param>
    /// <param name="requestForChange">The request for change to copy</param>
    /// <param name="includeWorkOrderInfo">Whether the work order summary is loaded</param>
    public RequestForChangeDTO(SecurityCredentials credentials, RequestForChange requestForChange, bool includeWorkOrderInfo = false)
    {
      // Values, including WorkOrderId, must be set before the work order lookup below uses them.
      SetValuesFromRequestForChange(credentials, requestForChange);
      //Include extra info as necessary
      if (includeWorkOrderInfo)
      {
        // The summary stays null when the work order is not found or the flag is false.
        var dbSession = DBSession.OpenNew(credentials);
        try
        {
          using (dbSession = dbSession.Connect())
          using (var helpDesk = HelpDeskFactory.GetInstance(dbSession.Credentials))
          {
            WorkOrderInfo wo = helpDesk.GetWorkOrderInfo(dbSession, WorkOrderId);
            if (wo != null)
            {
              WorkOrderSummary = wo.Summary;
            }
          }
        }
        finally
        {
          dbSession.Close();
        }
      }
    }

    #endregion

    #region Protected Methods
    private void SetValuesFromRequestForChange(SecurityCredentials credentials, RequestForChange requestForChange)
    {      
      Id = requestForChange.Id;
      PolicyName = requestForChange.PolicyName;
      LocalizedApprovalWorkflow = requestForChange.LocalizedApprovalWorkflow;
      LocalizedStatus = requestForChange.LocalizedStatus;
      Status = requestForChange.Status;
      ApprovalWorkflow = requestForChange.ApprovalWorkflow;
      IsDecided = requestForChange.IsDecided;
      DueDate = requestForChange.DueDate;
      FinalDecisionDate = requestForChange.FinalDecisionDate;
      // Builds a DTO for each decision, which opens a database session per decision to find its
      // reviewer's email.
      Decisions = new DecisionDTOCollection(credentials, requestForChange.Decisions);
      WorkOrderId = requestForChange.WorkOrderId;
      RequiredNumberOfApprovals = requestForChange.RequiredNumberOfApprovals;
    }

    #endregion
  }
}
