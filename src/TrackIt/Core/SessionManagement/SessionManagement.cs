/*
 * Sign-in first finds the technician and checks a PBKDF2 password or a Windows account. It then
 * looks up the technician's open sessions in the same application and refuses the sign-in, or
 * closes them, before storing the new session. A session is closed by setting ClosedDate, never by
 * deleting it. Each public call opens its own DBSession and closes it in a finally block.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using TrackIt.Business.Administration;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Localization;
using Session = TrackIt.Core.ClientSession.ClientSession;

namespace TrackIt.Core.SessionManagement
{
    /// <summary>
    /// Opens and closes the technicians' client sessions. A technician has at most one open
    /// session an application.
    /// </summary>
    public class SessionManagement : IDisposable
    {
        /// <summary>
        /// A stored hash must have three colon-separated parts, and this must be the first.
        /// </summary>
        private const string HashPrefix = "pbkdf2";
        /// <summary>
        /// This must equal the count used when the hash was made. Changing it makes every stored
        /// password fail.
        /// </summary>
        private const int HashIterations = 1000;

        /// <summary>
        /// Checks the sign-in and opens a session; throws
        /// <see cref="ClientSessionAlreadyOpenedException"/> when one is open already.
        /// </summary>
        public Session OpenSession(LoginInfo loginInfo)
        {
            return Open(loginInfo, false);
        }

        /// <summary>
        /// Checks the sign-in, closes the technician's open session and opens a new one.
        /// </summary>
        public Session CloseExistingAndOpenNewSession(LoginInfo loginInfo)
        {
            return Open(loginInfo, true);
        }

        /// <summary>
        /// Closes the session.
        /// </summary>
        public void CloseSession(Session clientSession)
        {
            // The session's own credentials reach the database.
            var db = DBSession.OpenNew(clientSession.Credentials);
            try
            {
                using (db.Connect())
                {
                    var stored = db.Get<Session>(clientSession.Id);
                    // A session that is missing or already closed is left as it is, so closing
                    // twice does no harm.
                    if (stored != null && stored.ClosedDate == null)
                    {
                        stored.ClosedDate = DateTime.Now;
                        db.SaveChanges();
                    }
                }
            }
            finally
            {
                db.Close();
            }
        }

        private Session Open(LoginInfo loginInfo, bool closeExisting)
        {
            // No credentials are available yet, because the technician has not been authenticated.
            var db = DBSession.OpenNew(null);
            try
            {
                using (db.Connect())
                {
                    // A refused sign-in throws UnauthorizedAccessException here, before any
                    // session is read.
                    var technician = Authenticate(db, loginInfo);
                    var open = db.Query<Session>()
                        .Where(s => s.TechnicianId == technician.Id && s.ClosedDate == null && s.ApplicationName == loginInfo.ApplicationName)
                        .ToList();
                    // With several open sessions, only the first one's computer is reported.
                    if (open.Count > 0 && !closeExisting)
                    {
                        throw new ClientSessionAlreadyOpenedException(technician.Login, open[0].ComputerName);
                    }
                    // The transaction starts after the refusal check, so a refused sign-in writes
                    // nothing. Closing the old sessions and saving the new one are committed
                    // together.
                    db.BeginTransaction();
                    foreach (var session in open)
                    {
                        session.ClosedDate = DateTime.Now;
                    }
                    db.SaveChanges();
                    var clientSession = new Session
                    {
                        TechnicianId = technician.Id,
                        PrincipalName = technician.Login,
                        FullName = technician.Name,
                        ApplicationName = loginInfo.ApplicationName,
                        ComputerName = loginInfo.ComputerName,
                        UserCultureName = technician.CultureName ?? Localizer.DefaultCultureName,
                    };
                    db.Save(clientSession);
                    db.CommitTransaction();
                    return clientSession;
                }
            }
            finally
            {
                db.Close();
            }
        }

        private static Technician Authenticate(DBSession db, LoginInfo loginInfo)
        {
            var technician = Administration.FindTechnicianByLogin(db, loginInfo.LoginName);
            // A missing technician is refused without checking anything else. Windows sign-in
            // compares domain users ignoring case, and every other sign-in checks the password.
            bool valid = technician != null && (loginInfo.AuthenticationType == AuthenticationType.WindowsAuthentication
                ? string.Equals(technician.DomainUser, loginInfo.DomainUser, StringComparison.OrdinalIgnoreCase)
                : VerifyPassword(technician.PasswordHash, loginInfo.Password ?? string.Empty));
            if (!valid)
            {
                throw new UnauthorizedAccessException(string.Format("The sign-in of '{0}' was refused.", loginInfo.LoginName));
            }
            return technician;
        }

        private static bool VerifyPassword(string storedHash, string password)
        {
            // A null hash becomes an empty string, and a hash of the wrong shape returns false. A
            // salt or hash part that is not valid base64 makes Convert throw FormatException.
            var parts = (storedHash ?? string.Empty).Split(':');
            if (parts.Length != 3 || parts[0] != HashPrefix)
            {
                return false;
            }
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, Convert.FromBase64String(parts[1]), HashIterations))
            {
                var expected = Convert.FromBase64String(parts[2]);
                // The derived key is as long as the stored hash, so a 32-byte stored hash is
                // compared with 32 derived bytes.
                var actual = pbkdf2.GetBytes(expected.Length);
                // An empty stored hash would equal any empty derivation, so it is refused.
                return expected.Length > 0 && actual.SequenceEqual(expected);
            }
        }

        public void Dispose()
        {
        }
    }
}
