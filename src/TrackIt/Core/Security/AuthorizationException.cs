using System;

namespace TrackIt.Core.Security
{
    /// <summary>
    /// Thrown when the technician is not granted the operation asked for.
    /// </summary>
    [Serializable]
    public class AuthorizationException : Exception
    {
        /// <summary>
        /// Initializes a new instance with the default message.
        /// </summary>
        public AuthorizationException()
            : base("You are not authorized to perform this operation.")
        {
        }
    }
}
