namespace CyreTro.Os.App
{
    /// <summary>
    /// A room as a listener at one moment.
    /// </summary>
    internal class ZoneReceiver : IZoneReceiver
    {
        public ZoneReceiver(bool aEnabled, bool aIsStatic, IZoneSender aZoneSender)
        {
            Enabled = aEnabled;
            IsStatic = aIsStatic;
            ZoneSender = aZoneSender;
        }

        public bool Enabled { get; }
        public bool IsStatic { get; }
        public IZoneSender ZoneSender { get; }
    }
}
