/*
 * Extends the media endpoint playlist contract with an observable that signals when playlists
 * change.
 */
using System;

using CyreTro.MediaEndpoint.Support;

namespace Ralvivel.MediaEndpoint
{
    interface IRalvivelPlaylistManager : IMediaEndpointPlaylists
    {
        IObservable<object> WhenPlaylistsChanged { get; }
    }
}
