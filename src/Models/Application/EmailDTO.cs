using System;
using TrackIt.Application.Web.TrackItWeb.Models.Common;
using TrackIt.Core.BOM.Notification;
using TrackIt.Core.Credential;

namespace TrackIt.Application.Web.TrackItWeb.Models.Application
{
    /// <summary>
    /// Represents an email message with DTO specific requirements and functions.
    /// </summary>
    public class EmailDTO : BaseDTO
    {
        public int Id { get; set; }

        public Guid Guid { get; set; }

        public string FromAddress { get; set; }

        public string ToAddress { get; set; }

        public string CcAddress { get; set; }

        public string BccAddress { get; set; }

        public string Subject { get; set; }

        public string BodyText { get; set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="EmailDTO"/> class.
        /// </summary>
        public EmailDTO()
        {
            // New messages start with Id 0 and a fresh Guid.
            this.Id = 0;
            this.Guid = System.Guid.NewGuid();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EmailDTO"/> class.
        /// </summary>
        /// <param name="fromAddress">The 'From' address for the email message.</param>
        /// <param name="toAddress">The 'To' address for the email message.</param>
        public EmailDTO(string fromAddress, string toAddress)
            : this()
        {
            this.FromAddress = fromAddress;
            this.ToAddress = toAddress;
        }

        /// <summary>
        /// Updates the message.
        /// </summary>
        /// <param name="senderDisplayName">The display name of the sender.</param>
        /// <param name="message">The message.</param>
        public void UpdateMessage(string senderDisplayName, Message message)
        {
            // Each of To, Cc and Bcc adds exactly one entry, even when that field is null or
            // empty, and the entries are appended to any addresses already on the message.
            message.FromAddress = new FromAddress(this.FromAddress, senderDisplayName);
            message.ToAddresses.Add(this.ToAddress);
            message.CcAddresses.Add(this.CcAddress);
            message.BccAddresses.Add(this.BccAddress);
            message.Subject = this.Subject;
            message.Body = this.BodyText;
        }
    }
}
