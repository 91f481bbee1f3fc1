/*
 * Disposable handle exposing an artist's biography and profile image as separately watchable query
 * results.
 */
using System;
using CyreTro.Os.App;

namespace Peldevio.Kazoo.Info
{
    public interface IArtistBiography : IDisposable
    {
        IWatchable<IQueryResult<IBiography>> Biography { get; }
        IWatchable<IQueryResult<IImage>> ProfileImage { get; }
    }
}
