using System;

namespace TrackIt.Core.Licensing
{
    /// <summary>
    /// The licensing service. No licence is installed with this program, so the licence it
    /// gives grants no item.
    /// </summary>
    public class Licensing : IDisposable
    {
        public License GetLicense()
        {
            return new License();
        }

        public void Dispose()
        {
        }
    }
}
