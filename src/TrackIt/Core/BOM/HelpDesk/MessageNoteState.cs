namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// Where a message note is on its way out.
    /// </summary>
    public enum MessageNoteState
    {
        /// <summary>A note that is not a message.</summary>
        EmailMessageNote = 0,
        ManualNotSent = 1,
        ManualSent = 2,
        MessageSendingInProgress = 3,
        MessageSent = 4,
    }
}
