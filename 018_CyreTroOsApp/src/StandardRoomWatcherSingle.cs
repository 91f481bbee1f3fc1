namespace CyreTro.Os.App
{
    /// <summary>
    /// Watches a room for a Single source.
    /// </summary>
    public class StandardRoomWatcherSingle : StandardRoomWatcher
    {
        public StandardRoomWatcherSingle(IStandardRoom aRoom, meldaTo.ILog aLog)
            : base(aRoom, aLog)
        {
            Start();
        }

        protected override bool IsSource(ITopologySource aSource) => aSource.IsSingleSource();
    }
}
