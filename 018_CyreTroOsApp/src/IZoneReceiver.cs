namespace CyreTro.Os.App
{
    /// <summary>
    /// A room as a listener: whether it can listen, whether it listens through a fixed zone output, and the sender it listens to (null when none).
    /// </summary>
    public interface IZoneReceiver
    {
        bool Enabled { get; }
        bool IsStatic { get; }
        IZoneSender ZoneSender { get; }
    }
}
