namespace CyreTro.Os.App
{
    /// <summary>
    /// Takes each snapshot that a media endpoint session hands back.
    /// </summary>
    public interface IUpdateableSessionModel<T>
    {
        void UpdateSnapshot(IWatchableSnapshot<T> aSnapshot);
    }
}
