using System;

namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// A save that the technician's rights do not allow.
    /// </summary>
    [Serializable]
    public class UpdateSecurityException : Exception
    {
        public UpdateSecurityException(string message)
            : base(message)
        {
        }
    }
}
