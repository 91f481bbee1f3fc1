namespace CyreTro.Os.App
{
    /// <summary>
    /// The media servers found on the network and the one chosen for music.
    /// </summary>
    public interface IStandardMedia
    {
        IWatchableOrdered<IProxyMediaEndpoint> MusicEndpoints { get; }
        /// <summary>
        /// The chosen server; disabled while none is chosen or it is gone.
        /// </summary>
        IWatchable<IMusicEndpoint> MusicEndpoint { get; }
        void SetLocal(string aId);
    }
}
