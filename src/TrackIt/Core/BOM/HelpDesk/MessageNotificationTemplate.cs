using System;
using TrackIt.Core.BOM.Notification;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// The template a hand-sent message to a requestor or a technician is built from. Subject and
    /// body may name work order fields as %FIELD%.
    /// </summary>
    [Serializable]
    public class MessageNotificationTemplate : IBOMObject
    {
        public int Id { get; set; }

        public RecipientType RecipientType { get; set; }

        public bool IsTextMessage { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public bool ShouldIncludeAttachments { get; set; }
    }
}
