/*
 * Turns a Message into a System.Net.Mail message and sends it, reporting bad input as
 * TrackItException codes. Send copies the sender, expands each recipient list through
 * AddAddresses, refuses a message left with no recipient, then sets subject, body, encodings and
 * attachments. CreateClient runs last because it may fill the sender from configuration, which
 * Send leaves empty when the message gives none. Disposing the MailMessage at the end of Send also
 * disposes the attachment streams it created.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Configuration;
using System.Net.Mail;
using System.Text;
using TrackIt.Framework.ErrorHandling;
using MailAttachment = System.Net.Mail.Attachment;

namespace TrackIt.Core.BOM.Notification
{
    /// <summary>
    /// Sends messages through System.Net.Mail with the mail settings of Web.config
    /// (system.net/mailSettings), which name the server or the pickup folder and the default
    /// sender.
    /// </summary>
    public static class Email
    {
        private static readonly char[] AddressSeparators = { ';', ',' };

        /// <summary>
        /// Sends the message. Empty recipient entries are skipped; a message left with no
        /// recipient at all is refused.
        /// </summary>
        public static void Send(Message message)
        {
            using (var mail = new MailMessage())
            {
                // A blank or whitespace sender counts as none, so CreateClient can supply the
                // configured default sender instead.
                if (message.FromAddress != null && !string.IsNullOrWhiteSpace(message.FromAddress.Address))
                {
                    mail.From = new MailAddress(message.FromAddress.Address.Trim(), message.FromAddress.DisplayName);
                }
                AddAddresses(mail.To, message.ToAddresses);
                AddAddresses(mail.CC, message.CcAddresses);
                AddAddresses(mail.Bcc, message.BccAddresses);
                // Checked after parsing, so lists holding only blanks or separators also end here.
                if (mail.To.Count + mail.CC.Count + mail.Bcc.Count == 0)
                {
                    throw new TrackItException(NotificationErrorCode.NoRecipient);
                }

                mail.Subject = message.Subject ?? string.Empty;
                mail.Body = message.Body ?? string.Empty;
                // UTF8Encoding(false) writes no byte-order mark.
                mail.SubjectEncoding = new UTF8Encoding(false);
                mail.BodyEncoding = new UTF8Encoding(false);
                // Rough guess only: any body with both angle brackets is sent as HTML.
                mail.IsBodyHtml = LooksLikeHtml(mail.Body);
                foreach (var attachment in message.Attachments)
                {
                    // An attachment with null data is sent as an empty file.
                    mail.Attachments.Add(new MailAttachment(new MemoryStream(attachment.Data ?? new byte[0]), attachment.Name));
                }

                using (var client = CreateClient(mail))
                {
                    client.Send(mail);
                }
            }
        }

        /// <summary>
        /// Makes the client from the mail settings, applied here in full because not every
        /// runtime's client reads the delivery method and the default sender by itself.
        /// </summary>
        private static SmtpClient CreateClient(MailMessage mail)
        {
            var client = new SmtpClient();
            // GetSection returns null when the section is absent; the client then keeps its own
            // defaults.
            var settings = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
            if (settings != null)
            {
                client.DeliveryMethod = settings.DeliveryMethod;
                if (settings.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
                {
                    client.PickupDirectoryLocation = settings.SpecifiedPickupDirectory.PickupDirectoryLocation;
                }
                // Only fills the sender when the message gave none, so an explicit sender always
                // wins.
                if (mail.From == null && !string.IsNullOrEmpty(settings.From))
                {
                    mail.From = new MailAddress(settings.From);
                }
            }
            return client;
        }

        private static void AddAddresses(MailAddressCollection target, System.Collections.Generic.IEnumerable<string> entries)
        {
            foreach (var address in entries.Where(e => !string.IsNullOrWhiteSpace(e))
                                           .SelectMany(e => e.Split(AddressSeparators, StringSplitOptions.RemoveEmptyEntries))
                                           .Select(a => a.Trim())
                                           .Where(a => a.Length > 0))
            {
                try
                {
                    // MailAddress throws FormatException on a malformed address; it is rethrown
                    // with that address so the error message can show it.
                    target.Add(new MailAddress(address));
                }
                catch (FormatException e)
                {
                    throw new TrackItException(e, NotificationErrorCode.InvalidAddress, address);
                }
            }
        }

        private static bool LooksLikeHtml(string body)
        {
            // "<p>Hi</p>" counts as HTML; "a < b" does not, since it has no ">".
            return body.IndexOf("<", StringComparison.Ordinal) >= 0 && body.IndexOf(">", StringComparison.Ordinal) > 0;
        }
    }
}
