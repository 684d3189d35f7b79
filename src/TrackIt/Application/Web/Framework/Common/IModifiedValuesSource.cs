using System.Collections.Generic;

namespace TrackIt.Application.Web.Framework.Common
{
    /// <summary>
    /// An object that tells which of its values changed since its edit began.
    /// </summary>
    public interface IModifiedValuesSource
    {
        Dictionary<string, object> GetModifiedValues();
    }
}
