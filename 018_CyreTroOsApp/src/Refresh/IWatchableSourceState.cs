namespace CyreTro.Os.App.Refresh
{
    /// <summary>
    /// What a room's source controller keeps for its source: whether it lists presets and what plays next.
    /// </summary>
    public interface IWatchableSourceState
    {
        Watchable<bool> HasSnapshot { get; }
        Watchable<bool> HasInfoNext { get; }
        Watchable<IInfoMetadata> InfoNext { get; }
    }
}
