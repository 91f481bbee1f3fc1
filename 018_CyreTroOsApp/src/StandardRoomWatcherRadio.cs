namespace CyreTro.Os.App
{
    /// <summary>
    /// Watches a room's Radio source: enabled once its device's Radio service is open, with the
    /// presets as a snapshot whose items select the source before they play.
    /// </summary>
    public class StandardRoomWatcherRadio : StandardRoomWatcher
    {
        private readonly Watchable<string> iProviderName;
        private ProxyHolder<IProxyRadio> iRadio;
        private WatchableSourceSelectorWatchableSnapshot iSnapshot;

        /// <param name="aProviderName">Who provides the stations, as shown; none when null.</param>
        public StandardRoomWatcherRadio(IStandardRoom aRoom, meldaTo.ILog aLog, string aProviderName = null)
            : base(aRoom, aLog)
        {
            iProviderName = new Watchable<string>(aRoom.Network, "ProviderName", aProviderName ?? string.Empty);
            Start();
        }

        public IWatchable<string> ProviderName => iProviderName;

        /// <summary>
        /// Null while not enabled.
        /// </summary>
        public IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot => iSnapshot?.Snapshot;

        protected override bool IsSource(ITopologySource aSource) => aSource.IsRadioSource();

        protected override void OnOpen(ITopologySource aSource)
        {
            iRadio = new ProxyHolder<IProxyRadio>(aSource.Device, aRadio =>
            {
                iSnapshot = new WatchableSourceSelectorWatchableSnapshot(iRoom.Network, aSource, aRadio.Snapshot);
                SetEnabled(true);
            });
        }

        protected override void OnClose()
        {
            iSnapshot?.Dispose();
            iSnapshot = null;
            iRadio.Dispose();
            iRadio = null;
        }

        public override void Dispose()
        {
            base.Dispose();
            iProviderName.Dispose();
        }
    }
}
