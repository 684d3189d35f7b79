using System;
using System.IO;

namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// The static parts of data access, as the controllers name them: DataAccess.ConfigurationManager.
    /// </summary>
    public static class DataAccess
    {
        /// <summary>
        /// The data access settings.
        /// </summary>
        public static class ConfigurationManager
        {
            /// <summary>
            /// Where the database is: the machine that holds the file and the file's name.
            /// </summary>
            public class ConnectionInformationConfiguration
            {
                public static ConnectionInformationConfiguration Default
                {
                    get { return new ConnectionInformationConfiguration(Environment.MachineName, Path.GetFileName(global::TrackIt.Core.DataAccess.Database.FilePath)); }
                }

                private ConnectionInformationConfiguration(string server, string database)
                {
                    Server = server;
                    Database = database;
                }

                public string Server { get; private set; }

                public string Database { get; private set; }
            }
        }
    }
}
