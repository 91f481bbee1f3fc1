/*
 * Disposable handle whose one watchable holds the query result for an artist's related images.
 */
using System;
using CyreTro.Os.App;

namespace Peldevio.Kazoo.Info
{
    public interface IRelatedImages : IDisposable
    {
        IWatchable<IQueryResult<System.Collections.Generic.IEnumerable<IImage>>> RelatedImages { get; }
    }
}
