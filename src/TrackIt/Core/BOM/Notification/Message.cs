using System;
using System.Collections.Generic;

namespace TrackIt.Core.BOM.Notification
{
    /// <summary>
    /// An e-mail message to send: sender, recipients, subject, body and attached files. Each
    /// recipient entry may hold several addresses separated by ";" or ",".
    /// </summary>
    [Serializable]
    public class Message
    {
        public Message()
        {
            ToAddresses = new List<string>();
            CcAddresses = new List<string>();
            BccAddresses = new List<string>();
            Attachments = new List<Attachment>();
        }

        public FromAddress FromAddress { get; set; }

        public List<string> ToAddresses { get; private set; }

        public List<string> CcAddresses { get; private set; }

        public List<string> BccAddresses { get; private set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public List<Attachment> Attachments { get; private set; }
    }
}
