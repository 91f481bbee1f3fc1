/*
 * Disposable playlist view model holding the item snapshot, group headers, and two int lists for
 * grouping, GroupByIndex and IndexByGroup, plus a favourites manager.
 */
using CyreTro.Os.App;
using StreamingService;
using System;
using System.Collections.Generic;

namespace Kazoo.Core.Playlists
{
    public interface IPlaylistViewModel : IDisposable
    {
        List<int> GroupByIndex { get; }
        List<int> IndexByGroup { get; }
        List<string> GroupHeaders { get; }
        IMediaEndpointFavouritesManager MediaEndpointFavouritesManager { get; }
        IList<IPlaylistItem> PlaylistSnapshot { get; }
    }
}
