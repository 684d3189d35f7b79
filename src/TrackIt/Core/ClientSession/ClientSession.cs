using System;
using TrackIt.Core.BOM;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;

namespace TrackIt.Core.ClientSession
{
    /// <summary>
    /// A technician's signed-in session of one application, kept in the database from sign-in
    /// until sign-out.
    /// </summary>
    [Serializable]
    public class ClientSession : IBOMObject
    {
        public int Id { get; set; }

        public int TechnicianId { get; set; }

        /// <summary>
        /// Gets or sets the technician's login.
        /// </summary>
        public string PrincipalName { get; set; }

        public string FullName { get; set; }

        public string ApplicationName { get; set; }

        /// <summary>
        /// Gets or sets the computer the session was opened from.
        /// </summary>
        public string ComputerName { get; set; }

        public string UserCultureName { get; set; }

        /// <summary>
        /// Gets or sets when the session was closed; null while it is open.
        /// </summary>
        public DateTime? ClosedDate { get; set; }

        /// <summary>
        /// Tells whether the stored session is still open.
        /// </summary>
        public bool IsValid()
        {
            var session = DBSession.OpenNew(Credentials);
            try
            {
                using (session.Connect())
                {
                    var stored = session.Get<ClientSession>(Id);
                    return stored != null && stored.ClosedDate == null;
                }
            }
            finally
            {
                session.Close();
            }
        }

        /// <summary>
        /// Gets the credentials of the session's technician.
        /// </summary>
        public SecurityCredentials Credentials
        {
            get { return new SecurityCredentials(TechnicianId, PrincipalName, FullName); }
        }
    }
}
