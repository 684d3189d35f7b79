namespace TrackIt.Application.Web
{
    /// <summary>
    /// Two values sent to the client together.
    /// </summary>
    public class Pair<T1, T2>
    {
        public Pair(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }

        public T1 First { get; private set; }

        public T2 Second { get; private set; }

        /// <summary>
        /// Gets the first value under the name the mobile settings' field lists are read by:
        /// the field's key.
        /// </summary>
        [System.Web.Script.Serialization.ScriptIgnore]
        public T1 key
        {
            get { return First; }
        }

        /// <summary>
        /// Gets the second value under the name the mobile settings' field lists are read by:
        /// whether the field shows only when it has a value.
        /// </summary>
        [System.Web.Script.Serialization.ScriptIgnore]
        public T2 isAuto
        {
            get { return Second; }
        }
    }
}
