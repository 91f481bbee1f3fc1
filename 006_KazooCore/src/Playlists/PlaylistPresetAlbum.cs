using System.Collections.Generic;
using CyreTro.Os.App;

namespace Kazoo.Core.Playlists
{
    /// <summary>
    /// An implementation of a <see cref="PlaylistMediaPresetItem"/> which represents a single album.
    /// <para>An album contains a number of <see cref="PlaylistPresetTrack"/> where all the tracks share the same <see cref="IMediaMetadata.Album"/></para>
    /// </summary>
    public class PlaylistPresetAlbum : PlaylistMediaPresetItem, IPlaylistAlbum
    {
        /// <summary>
        /// Held for the device the album belongs to.
        /// </summary>
        private readonly ITagManager iTagManager;
        /// <summary>
        /// The album name as passed in; GroupHeader returns it unchanged, even if it is empty.
        /// </summary>
        private readonly string iGroupHeader;

        /// <summary>
        /// Creates a new instance of a <see cref="PlaylistPresetAlbum"/>
        /// </summary>
        /// <param name="aPlaylistViewModel">A reference to the parent <see cref="PlaylistViewModel"/></param>
        /// <param name="aMediaPreset">The media preset to base this item on</param>
        /// <param name="aTagManager">The tag manager for the current device</param>
        /// <param name="aAlbumName">The name of the album</param>
        /// <param name="aGroupIndex">The index of the group in the playlist</param>
        /// <param name="aChecked">The checked state of the album</param>
        public PlaylistPresetAlbum(IPlaylistViewModel aPlaylistViewModel, IMediaPreset aMediaPreset, ITagManager aTagManager, string aAlbumName,
            int aGroupIndex, bool aChecked) : base(aPlaylistViewModel, aMediaPreset, aGroupIndex)
        {
            // Starts empty, so TrackCount is 0 until the caller fills Tracks.
            Tracks = new List<IMediaPreset>();
            iTagManager = aTagManager;
            iGroupHeader = aAlbumName;
            // Repeats the assignment made by the base constructor with the same value.
            GroupIndex = aGroupIndex;
            // Goes through the Selected setter, which raises the notification only if aChecked is
            // true, since the field starts false.
            Selected = aChecked;
            // Raises the notification unconditionally, so a false initial state is still
            // announced.
            RaisePropertyChanged(() => Selected);
            // LastSelected and IsActive are announced so bound views refresh their state once the
            // album has been built.
            RaisePropertyChanged(() => LastSelected);
            RaisePropertyChanged(() => IsActive);
        }

        /// <summary>
        /// A list of media presets contained in the album.
        /// </summary>
        public List<IMediaPreset> Tracks { get; set; }
        /// <summary>
        /// Returns the number of tracks in the album
        /// </summary>
        public int TrackCount { get { return Tracks.Count; } }
        /// <summary>
        /// Returns the name of the album
        /// </summary>
        public string GroupHeader { get { return iGroupHeader; } }

        /// <see cref="IPlaylistAlbum"/>
        public IPlaylistViewModel Parent { get { return iPlaylistViewModel; } }
    }
}
