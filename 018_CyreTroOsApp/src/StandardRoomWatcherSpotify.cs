namespace CyreTro.Os.App
{
    /// <summary>
    /// Watches a room for a Spotify source.
    /// </summary>
    public class StandardRoomWatcherSpotify : StandardRoomWatcher
    {
        public StandardRoomWatcherSpotify(IStandardRoom aRoom, meldaTo.ILog aLog)
            : base(aRoom, aLog)
        {
            Start();
        }

        protected override bool IsSource(ITopologySource aSource) => aSource.IsSpotifySource();
    }
}
