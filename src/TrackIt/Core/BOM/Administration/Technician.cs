using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using TrackIt.Core.BOM.Common;

namespace TrackIt.Core.BOM.Administration
{
    /// <summary>
    /// A technician's account: the login, the password hash the sign-in checks, and the Windows
    /// account it may sign in with.
    /// </summary>
    [Serializable]
    public class Technician : IBOMObject
    {
        public int Id { get; set; }

        public string Login { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the password hash: "pbkdf2:{salt}:{hash}", both base 64, SHA-1 with 1000
        /// iterations.
        /// </summary>
        public string PasswordHash { get; set; }

        /// <summary>
        /// Gets or sets the Windows account, DOMAIN\user, the technician may sign in with.
        /// </summary>
        public string DomainUser { get; set; }

        /// <summary>
        /// Gets or sets the security id of the Windows account.
        /// </summary>
        public string Sid { get; set; }

        public bool IsAdministrator { get; set; }

        /// <summary>
        /// Gets or sets the names of the operations a technician who is not an administrator
        /// may use.
        /// </summary>
        public List<string> AuthorizedOperations { get; set; }

        public string EmailAddress { get; set; }

        /// <summary>
        /// Gets the technician's e-mail address as an address object.
        /// </summary>
        [JsonIgnore]
        public EmailAddress Email
        {
            get { return new EmailAddress(EmailAddress); }
        }

        public string CultureName { get; set; }

        /// <summary>
        /// Gets or sets the address that text messages to the technician are mailed to.
        /// </summary>
        public string TextMessageAddress { get; set; }

        /// <summary>
        /// Gets or sets the longest text message the technician's phone takes, or null for the
        /// usual 160 characters.
        /// </summary>
        public int? TextMessageMaxLength { get; set; }

        /// <summary>
        /// Gets the technician's e-mail address when there is one.
        /// </summary>
        public bool TryGetEmailAddress(out string emailAddress)
        {
            emailAddress = EmailAddress;
            return !string.IsNullOrEmpty(emailAddress);
        }

        /// <summary>
        /// Gets the technician's text message address when there is one; the maximum length is
        /// replaced only when the technician sets one.
        /// </summary>
        public bool TryGetTextMessageAddress(ref string address, ref int maxLength)
        {
            if (string.IsNullOrEmpty(TextMessageAddress))
            {
                return false;
            }
            address = TextMessageAddress;
            if (TextMessageMaxLength.HasValue)
            {
                maxLength = TextMessageMaxLength.Value;
            }
            return true;
        }

        public TechnicianInfo ToTechnicianInfo()
        {
            return new TechnicianInfo(Id, Login, Name);
        }
    }
}
