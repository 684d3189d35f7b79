using System;
using System.Collections.Generic;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.Configuration;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;

namespace TrackIt.Core.Security
{
    /// <summary>
    /// The security service: administrators may use every operation, other technicians those
    /// their account grants.
    /// </summary>
    public class Security : IDisposable
    {
        public const string ConfigurationLocatorKey = "TrackIt.Core.Security";

        /// <summary>
        /// Gets the root section of the security settings file.
        /// </summary>
        public static ConfigurationSection Configuration
        {
            get { return new SecuritySettings().Root; }
        }

        public bool IsAuthorized(SecurityCredentials credentials, SecurableOperation operation, SecurableOperationPermission permission)
        {
            var technician = GetTechnician(credentials);
            return technician != null
                && (technician.IsAdministrator || (technician.AuthorizedOperations ?? new List<string>()).Contains(operation.Name));
        }

        /// <summary>
        /// Gets whether the technician of the credentials is an administrator.
        /// </summary>
        public bool IsAdministrator(SecurityCredentials credentials)
        {
            var technician = GetTechnician(credentials);
            return technician != null && technician.IsAdministrator;
        }

        /// <summary>
        /// Gets the technician of the credentials, or null when there are none or the technician is not stored.
        /// </summary>
        private static Technician GetTechnician(SecurityCredentials credentials)
        {
            if (credentials == null)
            {
                return null;
            }
            var db = DBSession.OpenNew(credentials);
            try
            {
                using (db.Connect())
                {
                    return db.Get<Technician>(credentials.TechnicianId);
                }
            }
            finally
            {
                db.Close();
            }
        }

        public void Dispose()
        {
        }

        private sealed class SecuritySettings : ConfigurationDataHandler
        {
            public SecuritySettings()
                : base(ConfigurationLocatorKey)
            {
            }

            public ConfigurationSection Root
            {
                get { return ComponentRootSection; }
            }
        }
    }
}
