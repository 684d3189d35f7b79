/*
 * Defines the data access error codes as static instances of a sealed class whose constructor is
 * private, so these three are the only ones; each pairs a code string with a default message.
 */
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// Error codes of the data access layer.
    /// </summary>
    public sealed class DataAccessErrorCode : ErrorCode
    {
        [DefaultErrorMessage("{0} {1} is locked by {2}.")]
        public static readonly DataAccessErrorCode EntityLockError = new DataAccessErrorCode("DataAccess.001");

        [DefaultErrorMessage("{0} {1} could not be unlocked.")]
        public static readonly DataAccessErrorCode EntityUnlockError = new DataAccessErrorCode("DataAccess.002");

        /// <summary>
        /// ObjectNotFoundException passes the entity name and then the id or the name as the two
        /// arguments of this code.
        /// </summary>
        [DefaultErrorMessage("{0} {1} does not exist.")]
        public static readonly DataAccessErrorCode EntityNotFound = new DataAccessErrorCode("DataAccess.003");

        private DataAccessErrorCode(string code) : base(code) { }
    }
}
