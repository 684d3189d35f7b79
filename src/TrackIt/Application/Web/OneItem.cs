namespace TrackIt.Application.Web
{
    /// <summary>
    /// One value sent to the client in the same shape as a <see cref="Pair{T1,T2}"/>.
    /// </summary>
    public class OneItem<T>
    {
        public OneItem(T first)
        {
            First = first;
        }

        public T First { get; private set; }
    }
}
