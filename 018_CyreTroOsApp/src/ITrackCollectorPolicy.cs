namespace CyreTro.Os.App
{
    /// <summary>
    /// What a track collector browses into, what it keeps and how many tracks it stops at.
    /// </summary>
    public interface ITrackCollectorPolicy
    {
        uint MaxTracks { get; }
        bool CanExpand(IMediaDatum aDatum);
        bool CanPlay(IMediaDatum aDatum);
    }
}
