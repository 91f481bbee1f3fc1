namespace CyreTro.Os.App
{
    /// <summary>
    /// Proxy onto a device's Info service: what the playing track is and how it is coded.
    /// </summary>
    public interface IProxyInfo : IProxy
    {
        IWatchable<IInfoMetadata> Metadata { get; }
        /// <summary>
        /// Text the stream carries about what is playing now, such as a radio station's current
        /// song.
        /// </summary>
        IWatchable<IInfoMetatext> Metatext { get; }
        IWatchable<IInfoDetails> Details { get; }
    }
}
