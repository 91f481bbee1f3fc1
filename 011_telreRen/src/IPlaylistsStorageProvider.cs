/*
 * Exposes the watched playlist list, a watched availability flag and a command queue for sending
 * commands.
 */
using CyreTro.Os.App;
using System;
using System.Collections.Generic;

namespace telreRen
{
    public interface IPlaylistsStorageProvider : IDisposable
    {
        IWatchable<IEnumerable<IPlaylist>> WatchablePlaylists { get; }
        ICommandQueue CommandQueue { get; }
        IWatchable<bool> Available { get; }
    }
}
