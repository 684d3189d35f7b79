using System;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// Thrown when a record asked for by id, or by name, is not stored.
    /// </summary>
    [Serializable]
    public class ObjectNotFoundException : TrackItException
    {
        /// <summary>
        /// Initializes a new instance for the entity name and id that were not found.
        /// </summary>
        public ObjectNotFoundException(string entityName, int id)
            : base(DataAccessErrorCode.EntityNotFound, entityName, id)
        {
            EntityName = entityName;
            EntityId = id;
        }

        /// <summary>
        /// Initializes a new instance for the entity name and the name that was not found.
        /// </summary>
        public ObjectNotFoundException(string entityName, string name)
            : base(DataAccessErrorCode.EntityNotFound, entityName, name)
        {
            EntityName = entityName;
        }

        /// <summary>
        /// Gets the name of the entity that was not found.
        /// </summary>
        public string EntityName { get; private set; }

        /// <summary>
        /// Gets the id that was not found.
        /// </summary>
        public int EntityId { get; private set; }
    }
}
