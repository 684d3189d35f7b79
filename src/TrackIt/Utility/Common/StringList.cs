using System;
using System.Collections.Generic;

namespace TrackIt.Utility.Common
{
    /// <summary>
    /// A list of strings.
    /// </summary>
    [Serializable]
    public class StringList : List<string>
    {
    }
}
