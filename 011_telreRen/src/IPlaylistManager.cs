/*
 * Manages playlists on a media endpoint, exposing the watched playlist list and a watched
 * availability flag. Each mutating operation, whether on a whole playlist or on its tracks, takes
 * a success callback and an error callback instead of returning a result. Create, update, append,
 * delete-tracks and move calls hand back an IPlaylist; DeletePlaylist's success callback takes no
 * argument.
 */
using CyreTro.Os.App;
using System;
using System.Collections.Generic;

namespace telreRen
{
    public interface IPlaylistManager : IDisposable
    {
        IProxyMediaEndpoint MediaEndpoint { get; }
        IWatchable<IEnumerable<IPlaylist>> WatchablePlaylists { get; }
        IWatchable<bool> Available { get; }

        IPlaylist GetPlaylist(IMediaDatum aMediaDatum);

        void CreatePlaylist(IEnumerable<IMediaMetadata> aTracks, string aTitle, Action<IPlaylist> aCallback, Action<Exception> aError);
        void UpdatePlaylist(IPlaylist aPlaylist, Action<IPlaylist> aCallback, Action<Exception> aError);
        void DeletePlaylist(IPlaylist aPlaylist, Action aCallback, Action<Exception> aError);

        void AppendTracks(IPlaylist aPlaylist, IEnumerable<IMediaMetadata> aTracks, Action<IPlaylist> aCallback, Action<Exception> aError); 
        void DeleteTracks(IPlaylist aPlaylist, IEnumerable<ITrack> aTracks, Action<IPlaylist> aCallback, Action<Exception> aError);
        void MoveTracks(IPlaylist aPlaylist, IEnumerable<ITrack> aTracks, ITrack aInsertAfter, Action<IPlaylist> aCallback, Action<Exception> aError);
    }
}
