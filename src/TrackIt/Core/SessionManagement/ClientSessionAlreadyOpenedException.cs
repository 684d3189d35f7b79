using System;

namespace TrackIt.Core.SessionManagement
{
    /// <summary>
    /// Thrown when a technician signs in while a session of theirs is open.
    /// </summary>
    public class ClientSessionAlreadyOpenedException : Exception
    {
        public ClientSessionAlreadyOpenedException(string loginName, string computerName)
            : base(string.Format("Technician {0} already has a session open from {1}.", loginName, computerName))
        {
            ComputerName = computerName;
        }

        /// <summary>
        /// Gets the computer the open session belongs to.
        /// </summary>
        public string ComputerName { get; private set; }
    }
}
