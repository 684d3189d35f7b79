/*
 * Opens connections to the database file and creates each entity table once per process, caching
 * the names in static state guarded by one lock. The first connection opened for a given file path
 * also seeds it: each JSON file in the Seed folder not yet listed in the _Seed table is loaded in
 * its own transaction, together with its _Seed entry. DBSession calls OpenConnection when it
 * connects and Table before every statement.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using Newtonsoft.Json.Linq;
using TrackIt.Utility.Common;

namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// The SQLite database file named by the appSetting TrackIt.DatabasePath. Tables are made on
    /// first use, one an entity type; on every start the data files under App_Data/Seed that the
    /// database has not taken yet fill it.
    /// </summary>
    internal static class Database
    {
        public const string PathSettingName = "TrackIt.DatabasePath";
        private const string DefaultPath = "~/App_Data/TrackIt.db";

        /// <summary>
        /// Guards KnownTables and _seededPath, which every connection in the process shares.
        /// </summary>
        private static readonly object SyncRoot = new object();
        /// <summary>
        /// Tables already created for the current path, compared without case, so CREATE TABLE runs
        /// once per name.
        /// </summary>
        private static readonly HashSet<string> KnownTables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The path last seeded; a different path clears KnownTables and seeds again.
        /// </summary>
        private static string _seededPath;

        /// <summary>
        /// Gets the path of the database file.
        /// </summary>
        public static string FilePath
        {
            // The setting is read on each call, so the path follows its current value, falling
            // back to the default.
            get { return Path.GetFullPath(ApplicationFolders.MapPath(System.Configuration.ConfigurationManager.AppSettings[PathSettingName] ?? DefaultPath)); }
        }

        public static SqliteConnection OpenConnection()
        {
            var path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var connection = new SqliteConnection("Data Source=" + path + ";Version=3;Default Timeout=30");
            connection.Open();
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "PRAGMA busy_timeout = 30000";
                command.ExecuteNonQuery();
            }
            lock (SyncRoot)
            {
                // Seeding runs under the lock, so threads opening the first connections together
                // seed the file once.
                if (_seededPath != path)
                {
                    // Tables known for an earlier path may not exist in the new file.
                    KnownTables.Clear();
                    Seed(connection);
                    _seededPath = path;
                }
            }
            return connection;
        }

        public static string TableName(Type type)
        {
            // Only the simple name is used, so types with one name in different namespaces share a
            // table; DBSession's tracking keys and EntityLock.EntityName use it too.
            return type.Name;
        }

        /// <summary>
        /// Gets the table of the type, creating it when it does not exist yet.
        /// </summary>
        public static string Table(SqliteConnection connection, Type type)
        {
            return Table(connection, TableName(type));
        }

        private static string Table(SqliteConnection connection, string name)
        {
            lock (SyncRoot)
            {
                if (!KnownTables.Contains(name))
                {
                    // AUTOINCREMENT keeps SQLite from reusing the ids of deleted rows; Data holds
                    // the row's JSON.
                    Execute(connection, "CREATE TABLE IF NOT EXISTS [" + name + "] (Id INTEGER PRIMARY KEY AUTOINCREMENT, Data TEXT NOT NULL)");
                    // The name is remembered only after the create succeeded, so a failed create
                    // is tried again on the next call.
                    KnownTables.Add(name);
                }
            }
            return name;
        }

        private static void Seed(SqliteConnection connection)
        {
            // Without this folder nothing is seeded and _Seed is not created.
            var folder = Path.Combine(ApplicationFolders.AppData, "Seed");
            if (!Directory.Exists(folder))
            {
                return;
            }
            Execute(connection, "CREATE TABLE IF NOT EXISTS [_Seed] (Name TEXT PRIMARY KEY)");
            // Ordinal order compares character by character: "10.json" loads before "2.json", and
            // a later file replaces rows with the same Id.
            foreach (var file in Directory.GetFiles(folder, "*.json").OrderBy(f => f, StringComparer.Ordinal))
            {
                var name = Path.GetFileName(file);
                // COUNT(*) comes back as a boxed 64-bit integer, which never equals an int 0,
                // hence 0L.
                if (Execute(connection, "SELECT COUNT(*) FROM [_Seed] WHERE Name = @p0", name).Equals(0L))
                {
                    using (var transaction = connection.BeginTransaction())
                    {
                        // Each file is one object whose property names are table names and whose
                        // values are arrays of rows, as {"Table": [{"Id": 1, ...}]}.
                        foreach (var table in JObject.Parse(File.ReadAllText(file)).Properties())
                        {
                            var tableName = Table(connection, table.Name);
                            foreach (JObject row in table.Value)
                            {
                                // The whole row, Id included, is stored compactly as Data.
                                Execute(connection, "INSERT OR REPLACE INTO [" + tableName + "] (Id, Data) VALUES (@p0, @p1)", (int)row["Id"], row.ToString(Newtonsoft.Json.Formatting.None));
                            }
                        }
                        // Once recorded, the file is skipped on later starts even if it changes.
                        Execute(connection, "INSERT INTO [_Seed] (Name) VALUES (@p0)", name);
                        transaction.Commit();
                    }
                }
            }
        }

        private static object Execute(SqliteConnection connection, string sql, params object[] values)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.Add(new SqliteParameter("@p" + i, values[i]));
                }
                return command.ExecuteScalar();
            }
        }
    }
}
