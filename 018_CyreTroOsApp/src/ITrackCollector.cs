using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Gathers the playable tracks below a list of media data.
    /// </summary>
    public interface ITrackCollector : IDisposable
    {
        void Cancel();
        Task<IEnumerable<IMediaDatum>> Collect(IProxyMediaEndpoint aMediaEndpoint, IMediaDatum aDatum, CancellationToken aToken, string[] aLocale);
        Task<IEnumerable<IMediaDatum>> Collect(IProxyMediaEndpoint aMediaEndpoint, IEnumerable<IMediaDatum> aDatums, CancellationToken aToken, string[] aLocale);
    }
}
