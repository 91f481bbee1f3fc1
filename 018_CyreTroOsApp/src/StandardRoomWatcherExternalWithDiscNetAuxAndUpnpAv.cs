namespace CyreTro.Os.App
{
    /// <summary>
    /// Watches a room's external sources as StandardRoomWatcherExternal does, counting the Disc,
    /// NetAux and UpnpAv sources among them.
    /// </summary>
    public class StandardRoomWatcherExternalWithDiscNetAuxAndUpnpAv : StandardRoomWatcherExternal
    {
        public StandardRoomWatcherExternalWithDiscNetAuxAndUpnpAv(IStandardRoom aRoom, meldaTo.ILog aLog)
            : base(aRoom, aLog)
        {
        }

        protected override bool IsSource(ITopologySource aSource)
        {
            return base.IsSource(aSource) || aSource.IsDiscSource() || aSource.IsNetAuxSource() || aSource.IsUPnPAVSource();
        }
    }
}
