namespace CyreTro.Xen
{
    /// <summary>
    /// How far a build has come on its way to the public: reports and tickets carry it by name, and
    /// the updater asks for builds of a given quality.
    /// </summary>
    public enum EReleaseQuality
    {
        eAlpha,
        eBeta,
        eGold,
        ePublic
    }
}
