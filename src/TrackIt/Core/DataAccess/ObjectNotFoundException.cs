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
        }

        /// <summary>
        /// Initializes a new instance for the entity name and the name that was not found.
        /// </summary>
        public ObjectNotFoundException(string entityName, string name)
            : base(DataAccessErrorCode.EntityNotFound, entityName, name)
        {
        }
    }
}
