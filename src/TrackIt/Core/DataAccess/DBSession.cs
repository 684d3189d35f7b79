using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mono.Data.Sqlite;
using Newtonsoft.Json;
using TrackIt.Core.BOM;
using TrackIt.Core.Credential;

namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// The unit of work over the SQLite database. Each entity type has a table of rows holding
    /// the entity serialized; the objects a session loads are kept by id, and SaveChanges writes
    /// back those that changed since they were loaded or saved.
    /// </summary>
    public class DBSession : IDisposable
    {
        private readonly Dictionary<string, TrackedEntity> _tracked = new Dictionary<string, TrackedEntity>();
        private SqliteConnection _connection;
        private SqliteTransaction _transaction;
        private int _connectCount;
        private int? _autoLogActivityId;

        private DBSession(SecurityCredentials credentials)
        {
            Credentials = credentials;
            IsOpen = true;
        }

        /// <summary>
        /// Gets the credentials the session works for.
        /// </summary>
        public SecurityCredentials Credentials { get; private set; }

        public bool IsOpen { get; private set; }

        /// <summary>
        /// Gets the activity that the changes saved now are recorded under, if one was begun.
        /// </summary>
        public int? AutoLogActivityId
        {
            get { return _autoLogActivityId; }
        }

        public static DBSession OpenNew(SecurityCredentials credentials)
        {
            return new DBSession(credentials);
        }

        /// <summary>
        /// Opens a new session for the same credentials, with its own loaded objects.
        /// </summary>
        public DBSession OpenChild()
        {
            return new DBSession(Credentials);
        }

        /// <summary>
        /// Connects the session to the database; disposing the result disconnects it once every
        /// Connect has been disposed.
        /// </summary>
        public DBSession Connect()
        {
            if (!IsOpen)
            {
                throw new InvalidOperationException("The database session is closed.");
            }
            if (_connectCount++ == 0)
            {
                _connection = Database.OpenConnection();
            }
            return this;
        }

        public void Dispose()
        {
            if (_connectCount > 0 && --_connectCount == 0)
            {
                if (_transaction != null)
                {
                    RollbackTransaction();
                }
                _connection.Dispose();
                _connection = null;
            }
        }

        /// <summary>
        /// Ends the session and forgets what it loaded.
        /// </summary>
        public void Close()
        {
            while (_connectCount > 0)
            {
                Dispose();
            }
            _tracked.Clear();
            IsOpen = false;
        }

        public void BeginTransaction()
        {
            _transaction = Connection.BeginTransaction();
        }

        /// <summary>
        /// Writes back the loaded objects that changed, as SaveChanges does, and commits the
        /// transaction with them.
        /// </summary>
        public void CommitTransaction()
        {
            if (_transaction != null)
            {
                SaveChanges();
                CommitWithoutChanges();
            }
        }

        private void CommitWithoutChanges()
        {
            if (_transaction != null)
            {
                _transaction.Commit();
                _transaction = null;
            }
        }

        /// <summary>
        /// Undoes the open transaction.
        /// </summary>
        public void RollbackTransaction()
        {
            if (_transaction != null)
            {
                _transaction.Rollback();
                _transaction = null;
            }
        }

        /// <summary>
        /// Records the changes saved from now on under the given activity.
        /// </summary>
        public void BeginAutoLogActivity(int activityId)
        {
            _autoLogActivityId = activityId;
        }

        public void EndAutoLogActivity()
        {
            _autoLogActivityId = null;
        }

        /// <summary>
        /// Writes back every loaded object that changed since it was loaded or saved.
        /// </summary>
        public void SaveChanges()
        {
            using (Connect())
            {
                foreach (var entry in _tracked.Values.ToList())
                {
                    var json = Serialize(entry.Entity, entry.Type);
                    if (json != entry.Json)
                    {
                        Write(entry.Type, entry.Entity, json);
                        entry.Json = json;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the stored object of the type with the id, or null.
        /// </summary>
        public T Get<T>(int id) where T : class, IBOMObject
        {
            return (T)Get(typeof(T), id);
        }

        /// <summary>
        /// Gets the stored object of the type with the id, or null.
        /// </summary>
        public object Get(Type type, int id)
        {
            TrackedEntity entry;
            if (_tracked.TryGetValue(Key(type, id), out entry))
            {
                return entry.Entity;
            }
            using (Connect())
            {
                var json = ExecuteScalar("SELECT Data FROM [" + Database.Table(Connection, type) + "] WHERE Id = @id", id) as string;
                return json == null ? null : Track(type, id, json);
            }
        }

        /// <summary>
        /// Gets every stored object of the type, to be queried with LINQ.
        /// </summary>
        public List<T> Query<T>() where T : class, IBOMObject
        {
            var result = new List<T>();
            using (Connect())
            {
                var rows = new List<KeyValuePair<int, string>>();
                using (var command = CreateCommand("SELECT Id, Data FROM [" + Database.Table(Connection, typeof(T)) + "] ORDER BY Id"))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        rows.Add(new KeyValuePair<int, string>(reader.GetInt32(0), reader.GetString(1)));
                    }
                }
                foreach (var row in rows)
                {
                    TrackedEntity entry;
                    result.Add((T)(_tracked.TryGetValue(Key(typeof(T), row.Key), out entry) ? entry.Entity : Track(typeof(T), row.Key, row.Value)));
                }
            }
            return result;
        }

        /// <summary>
        /// Stores the object now, under its id, or under the next id when it has none.
        /// </summary>
        public void Save<T>(T entity) where T : class, IBOMObject
        {
            Save(typeof(T), entity);
        }

        /// <summary>
        /// Stores the object in the table of the given type, giving it the next id when it has none.
        /// </summary>
        public void Save(Type type, IBOMObject entity)
        {
            using (Connect())
            {
                var table = Database.Table(Connection, type);
                if (entity.Id <= 0)
                {
                    ExecuteScalar("INSERT INTO [" + table + "] (Data) VALUES ('')");
                    entity.Id = Convert.ToInt32(ExecuteScalar("SELECT last_insert_rowid()"));
                }
                var json = Serialize(entity, type);
                Write(type, entity, json);
                _tracked[Key(type, entity.Id)] = new TrackedEntity(type, entity, json);
            }
        }

        /// <summary>
        /// Stops tracking the object: changes made to it from now on are not written back by
        /// <see cref="SaveChanges"/>, and the session loads a fresh copy when asked for it again.
        /// </summary>
        public void Detach(object entity)
        {
            foreach (var key in _tracked.Where(entry => ReferenceEquals(entry.Value.Entity, entity)).Select(entry => entry.Key).ToList())
            {
                _tracked.Remove(key);
            }
        }

        /// <summary>
        /// Deletes the stored object of the type with the id.
        /// </summary>
        public void Delete<T>(int id) where T : class, IBOMObject
        {
            using (Connect())
            {
                ExecuteScalar("DELETE FROM [" + Database.Table(Connection, typeof(T)) + "] WHERE Id = @id", id);
                _tracked.Remove(Key(typeof(T), id));
            }
        }

        /// <summary>
        /// Locks the object for the session's technician. The object tells the outcome: locked
        /// (now or already by the same technician), or held by another technician, named in
        /// LockedBy.
        /// </summary>
        /// <returns>Whether the technician holds the lock.</returns>
        public bool Lock<T>(T entity) where T : LockableBOMObject
        {
            using (Connect())
            {
                bool ownTransaction = _transaction == null;
                if (ownTransaction)
                {
                    BeginTransaction();
                }
                try
                {
                    var held = FindLock(typeof(T), entity.Id);
                    entity.WasAlreadyLockedBySelf = held != null && held.TechnicianId == Credentials.TechnicianId;
                    entity.WasLocked = held == null || entity.WasAlreadyLockedBySelf;
                    entity.LockedBy = held == null ? Credentials.FullName : held.TechnicianName;
                    if (held == null)
                    {
                        Save(new EntityLock
                        {
                            EntityName = Database.TableName(typeof(T)),
                            EntityId = entity.Id,
                            TechnicianId = Credentials.TechnicianId,
                            TechnicianName = Credentials.FullName,
                        });
                    }
                    if (ownTransaction)
                    {
                        CommitWithoutChanges();
                    }
                }
                finally
                {
                    if (ownTransaction)
                    {
                        RollbackTransaction();
                    }
                }
                return entity.WasLocked;
            }
        }

        /// <summary>
        /// Releases the session's technician's lock on the object.
        /// </summary>
        /// <returns>False when another technician holds the lock, else true.</returns>
        public bool Unlock<T>(T entity) where T : LockableBOMObject
        {
            using (Connect())
            {
                var held = FindLock(typeof(T), entity.Id);
                if (held != null && held.TechnicianId != Credentials.TechnicianId)
                {
                    return false;
                }
                if (held != null)
                {
                    Delete<EntityLock>(held.Id);
                }
                entity.WasLocked = false;
                entity.WasAlreadyLockedBySelf = false;
                return true;
            }
        }

        private EntityLock FindLock(Type type, int id)
        {
            var name = Database.TableName(type);
            return Query<EntityLock>().FirstOrDefault(l => l.EntityName == name && l.EntityId == id);
        }

        internal SqliteConnection Connection
        {
            get
            {
                if (_connection == null)
                {
                    throw new InvalidOperationException("The database session is not connected.");
                }
                return _connection;
            }
        }

        internal object ExecuteScalar(string sql, params object[] values)
        {
            using (var command = CreateCommand(sql, values))
            {
                return command.ExecuteScalar();
            }
        }

        private SqliteCommand CreateCommand(string sql, params object[] values)
        {
            var command = Connection.CreateCommand();
            command.CommandText = sql;
            command.Transaction = _transaction;
            if (values.Length > 0)
            {
                command.Parameters.Add(new SqliteParameter("@id", values[0]));
            }
            if (values.Length > 1)
            {
                command.Parameters.Add(new SqliteParameter("@data", values[1]));
            }
            return command;
        }

        private void Write(Type type, IBOMObject entity, string json)
        {
            ExecuteScalar("INSERT OR REPLACE INTO [" + Database.Table(Connection, type) + "] (Id, Data) VALUES (@id, @data)", entity.Id, json);
        }

        private object Track(Type type, int id, string json)
        {
            var entity = EntitySerializer.Deserialize(this, json, type);
            _tracked[Key(type, id)] = new TrackedEntity(type, (IBOMObject)entity, json);
            return entity;
        }

        private string Serialize(object entity, Type type)
        {
            return EntitySerializer.Serialize(this, entity, type);
        }

        private static string Key(Type type, int id)
        {
            return Database.TableName(type) + "#" + id;
        }

        private sealed class TrackedEntity
        {
            public TrackedEntity(Type type, IBOMObject entity, string json)
            {
                Type = type;
                Entity = entity;
                Json = json;
            }

            public Type Type { get; private set; }

            public IBOMObject Entity { get; private set; }

            public string Json { get; set; }
        }
    }
}
