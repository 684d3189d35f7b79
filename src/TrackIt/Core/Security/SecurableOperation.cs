namespace TrackIt.Core.Security
{
    /// <summary>
    /// An operation whose use a technician must be granted, named as the client knows it.
    /// </summary>
    public class SecurableOperation
    {
        public SecurableOperation(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Initializes an operation of a part of the program, such as "HelpDesk".
        /// </summary>
        public SecurableOperation(string domain, string name)
            : this(name)
        {
            Domain = domain;
        }

        /// <summary>
        /// Gets the part of the program the operation belongs to.
        /// </summary>
        public string Domain { get; private set; }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
