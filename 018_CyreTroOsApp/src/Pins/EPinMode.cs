namespace CyreTro.Os.App.Pins
{
    /// <summary>
    /// Pin modes that the app itself defines; streaming services name their own mode ("qobuz",
    /// "tidal", "tunein"). ToModeString writes the member name in lower case.
    /// </summary>
    public enum EPinMode
    {
        /// <summary>
        /// A pin that selects one of a device's sources; its uri carries the device udn.
        /// </summary>
        CyreTroSource
    }
}
