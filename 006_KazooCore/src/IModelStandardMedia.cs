/*
 * Disposable model of music endpoints that exposes the current endpoint and all known endpoints as
 * watchables. A selected set is changed by id through AddSelected and RemoveSelected, and
 * SetMusicEndpoint switches the current endpoint by id.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace Kazoo.Core
{
    public interface IModelStandardMedia : IDisposable
    {
        IWatchable<IMusicEndpoint> MusicEndpoint { get; }
        IWatchableOrdered<IProxyMediaEndpoint> MusicEndpoints { get; }
        IWatchableUnordered<Watchable<IMusicEndpoint>> SelectedMusicEndpoints { get; }
        IList<MediaServerSetting> SelectedEndpoints { get; }
        void AddSelected(string aId);
        void RemoveSelected(string aId);
        void SetMusicEndpoint(string aId);
    }
}
