using System.Collections;

namespace TrackIt.Core.BOM
{
    /// <summary>
    /// A list of business objects or their references, as the entity cache hands them out.
    /// </summary>
    public interface IBOMCollection : IEnumerable
    {
        int Count { get; }
    }
}
