namespace CyreTro.Os.App
{
    /// <summary>
    /// Standby of a room, folded from the standby of each of its groups: none, some or all of
    /// them in standby.
    /// </summary>
    public enum EStandby
    {
        eUnknown,
        eSomeInStandby,
        eAllInStandby
    }
}
