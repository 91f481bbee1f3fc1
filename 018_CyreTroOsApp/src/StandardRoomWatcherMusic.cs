namespace CyreTro.Os.App
{
    /// <summary>
    /// Watches a room's Playlist source: enabled once its device's Playlist service is open, with
    /// a writer that plays media data through that playlist.
    /// </summary>
    public class StandardRoomWatcherMusic : StandardRoomWatcher
    {
        private ProxyHolder<IProxyPlaylist> iPlaylist;

        public StandardRoomWatcherMusic(IStandardRoom aRoom, meldaTo.ILog aLog)
            : base(aRoom, aLog)
        {
            Start();
        }

        /// <summary>
        /// Null while not enabled.
        /// </summary>
        public IStandardPlaylistWriter PlaylistWriter { get; private set; }

        /// <summary>
        /// The playlist's tracks; null while not enabled.
        /// </summary>
        public IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot => iPlaylist?.Proxy?.Snapshot;

        /// <summary>
        /// The playlist's play modes and playing track; null while not enabled.
        /// </summary>
        public IWatchable<bool> Shuffle => iPlaylist?.Proxy?.Shuffle;
        public IWatchable<bool> Repeat => iPlaylist?.Proxy?.Repeat;
        public IWatchable<int> InfoCurrentIndex => iPlaylist?.Proxy?.InfoCurrentIndex;

        public void SetShuffle(bool aValue)
        {
            iPlaylist?.Proxy?.SetShuffle(aValue);
        }

        public void SetRepeat(bool aValue)
        {
            iPlaylist?.Proxy?.SetRepeat(aValue);
        }

        protected override bool IsSource(ITopologySource aSource) => aSource.IsPlaylistSource();

        protected override void OnOpen(ITopologySource aSource)
        {
            iPlaylist = new ProxyHolder<IProxyPlaylist>(aSource.Device, aPlaylist =>
            {
                PlaylistWriter = new StandardPlaylistWriter(iRoom.Network.TagManager, new PlaylistWriter(iRoom.Network, aSource, aPlaylist), iLog);
                SetEnabled(true);
            });
        }

        protected override void OnClose()
        {
            (PlaylistWriter as StandardPlaylistWriter)?.Dispose();
            PlaylistWriter = null;
            iPlaylist.Dispose();
            iPlaylist = null;
        }
    }
}
