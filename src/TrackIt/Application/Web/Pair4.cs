/*
 * Holds four values, set once by the constructor and read-only afterwards, for sending to the
 * client together.
 */
namespace TrackIt.Application.Web
{
    /// <summary>
    /// Four values sent to the client together.
    /// </summary>
    public class Pair<T1, T2, T3, T4>
    {
        /// <summary>
        /// The arguments go in order to First through Fourth.
        /// </summary>
        public Pair(T1 first, T2 second, T3 third, T4 fourth)
        {
            First = first;
            Second = second;
            Third = third;
            Fourth = fourth;
        }

        public T1 First { get; private set; }

        public T2 Second { get; private set; }

        public T3 Third { get; private set; }

        public T4 Fourth { get; private set; }
    }
}
