/*
 * Disposable bundle of a room's channel, metadata, metatext and details information sources.
 */
using System;
using CyreTro.Os.App;

namespace Kazoo.Core
{
    public interface IRoomInfo : IDisposable
    {
        IInfoChannel Channel { get; }
        IInfoMetadata Metadata { get; }
        IInfoMetatext Metatext { get; }
        IInfoDetails Details { get; }
    }
}
