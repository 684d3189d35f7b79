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

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
