using System;
using TrackIt.Core.Credential;

namespace TrackIt.Business.Library
{
    /// <summary>
    /// The library business service: library items, their check-outs and check-ins.
    /// </summary>
    public class Library : IDisposable
    {
        public Library(SecurityCredentials credentials)
        {
            Credentials = credentials;
        }

        protected SecurityCredentials Credentials { get; private set; }

        public void Dispose()
        {
        }
    }
}
