namespace CyreTro.Xen
{
    /// <summary>
    /// The operating system the app runs on.
    /// </summary>
    public enum EPlatform
    {
        Unknown,
        Windows,
        WinRT,
        Mac,
        iOS,
        Android,
        Linux
    }
}
