/*
 * Builds read-only transfer objects from change management decisions. The full constructor copies
 * the decision's fields and turns its notes into a single text block. It also looks up the
 * reviewer's email by full name in a newly opened database session. DecisionDTOCollection wraps
 * one DTO per decision, so building it from a DecisionCollection opens one session per decision.
 * The note format comes from a localized label that is loaded once and shared by all instances.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Web;
using TrackIt.Application.Web.TrackItWeb.Models.Common;
using TrackIt.Business.Administration;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.ChangeManagement;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Localization;
using TrackIt.Core.Security;
using TrackIt.Core.BOM;

namespace TrackIt.Application.Web.TrackItWeb.Models
{
  public class DecisionDTO
  {
    #region Constructors

    /// <summary>
    /// The parameterless constructor leaves every property at its default value, since the setters
    /// are private.
    /// </summary>
    public DecisionDTO()
    {
    }

    public DecisionDTO(SecurityCredentials credentials, Decision decision)
    {      
      SetValuesFromDecision(credentials, decision);
    }

    #endregion

    #region Protected Methods

    private void SetValuesFromDecision(SecurityCredentials credentials, Decision decision)
    {      
      Id = decision.Id;
      DecisionReviewerFullName = decision.DecisionReviewerFullName;      
      DecisionReviewerUserId = decision.DecisionReviewer.Id;
      Status = decision.Status;
      IsDecided = decision.IsDecided;
      LocalizedStatus = decision.LocalizedStatus;      
      NotesAsString = ConvertNotesToString(decision.Notes);
      // The email lookup is the only step that reaches the database; a user with no email address
      // leaves the property null.
      DecisionReviewerEmail = GetDecisionReviewerEmail(credentials, decision);
      RequestForChangeId = decision.RequestForChange.Id;
    }

    private string GetDecisionReviewerEmail(SecurityCredentials credentials, Decision decision)
    {
      // Connect's result replaces dbSession. The using block therefore disposes the connected
      // session, and the finally block closes that same session even when the lookup throws.
      var dbSession = DBSession.OpenNew(credentials);
      try
      {
        using (dbSession = dbSession.Connect())
        using (var administration = AdministrationFactory.GetInstance(dbSession.Credentials))
        {
          User user = administration.GetUserByFullName(dbSession, decision.DecisionReviewerFullName);
          string decisionReviewerEmail;
          return user.TryGetEmailAddress(out decisionReviewerEmail) ? decisionReviewerEmail : null;
        }
      }
      finally
      {
        dbSession.Close();
      }
    }

    private string ConvertNotesToString(DecisionNoteCollection decisionNotes)
    {
      string result = string.Empty;

      if (decisionNotes != null)
      {
        // Each note fills the localized format with its category, creation date, author and text,
        // in that order. Only the note text is HTML-encoded; the category and author are inserted
        // unchanged.
        System.Collections.Generic.IEnumerable<string> formattedNotes = decisionNotes.Select(note => string.Format(DecisionNoteFormat, note.LocalizedCategory, note.CreatedDate, note.CreatedBy, HttpUtility.HtmlEncode(note.Text)));
        // The separator goes only between notes, so a single note yields just its formatted text
        // and an empty collection yields an empty string.
        result = string.Join(DecisionNoteSeparatorLine, formattedNotes.ToArray());
      }

      return result;
    }

    #endregion

    #region Public Properties    

    /// <summary>
    /// The id of the decision
    /// </summary>
    public int Id { get; private set; }

    /// <summary>
    /// The reviewer fullname
    /// </summary>
    public string DecisionReviewerFullName { get; private set; }

    /// <summary>
    /// The id of the person making the decision
    /// </summary>
    public int DecisionReviewerUserId { get; private set; }

    /// <summary>
    /// The status of a decision
    /// </summary>
    public DecisionStatusType Status { get; private set; }
    
    /// <summary>
    /// An indicator as to whether or not a decision has been made
    /// </summary>
    public bool IsDecided { get; private set; }

    /// <summary>
    /// The localized representation of the status of a decision
    /// </summary>
    public string LocalizedStatus { get; private set; }

    /// <summary>
    /// The formatted notes for this decision
    /// </summary>
    public string NotesAsString { get; private set; }
    #endregion

    #region Meta Data ID
    private const int DecisionNoteFormatMetadataId = 7122;
    #endregion

    #region Private Methods
    static private string DecisionNoteFormat
    {
      get
      {
        if (null == _decisionNoteFormat)
        {
          // The label is read from the default localizer on first access and kept in the static
          // field. Later changes to the label are not picked up while the process runs.
          _decisionNoteFormat = Localization.GetDefaultLocalizer().GetLabelLocalized(DecisionNoteFormatMetadataId);
        }
        return _decisionNoteFormat;
      }
    }
    #endregion

    /// <summary>
    /// A newline, 55 underscores, then two newlines, which places a rule followed by a blank line
    /// between consecutive notes.
    /// </summary>
    private static readonly string DecisionNoteSeparatorLine = string.Format("{0}{1}{0}{0}", Environment.NewLine, new string('_', 55));
    private static string _decisionNoteFormat;

    /// <summary>
    /// The email address of the decision reviewer
    /// </summary>
    public string DecisionReviewerEmail { get; private set; }

    /// <summary>
    /// Get the request for change ID associated with this decision
    /// </summary>
    public int RequestForChangeId { get; private set; }       
  }

  public class DecisionDTOCollection: List<DecisionDTO>
  {
    public DecisionDTOCollection()
    {
    }

    public DecisionDTOCollection(IEnumerable<DecisionDTO> source)
      : base(source)
    {
    }

    public DecisionDTOCollection(SecurityCredentials credentials, DecisionCollection decisionCollection)
    {
      // Creates one DTO per decision, in collection order; each constructor call opens and closes
      // its own session for the email lookup.
      foreach (Decision decision in decisionCollection)
      {
        Add(new DecisionDTO(credentials, decision));
      }
    }
  }
}
