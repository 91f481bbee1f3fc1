/*
 * One playlist entry: its metadata, track number, settable position and group index, favourite
 * state and command, playback and selection flags, active state, media preset, and compilation
 * flag.
 */
using CyreTro.Os.App;
using System.Windows.Input;

namespace Kazoo.Core.Playlists
{
    public interface IPlaylistItem
    {
        int GroupIndex { get; set; }
        IMediaMetadata Metadata { get; }
        uint Track { get; }
        uint Position { get; set; }
        bool IsFavourited { get; }
        ICommand CommandFavourite { get; }
        bool CanFavourite { get; }
        bool Playing { get; }
        bool Buffering { get; }
        bool Selected { get; set; }
        bool LastSelected { get; }
        bool IsActive { get; }
        IMediaPreset MediaPreset { get; }
        bool IsCompilation { get; set; }
    }
}
