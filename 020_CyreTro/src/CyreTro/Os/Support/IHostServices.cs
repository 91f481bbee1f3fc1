namespace CyreTro.Os.Support
{
    /// <summary>
    /// Services the host program offers beside the network stack. The app offers none, so it has no members.
    /// </summary>
    public interface IHostServices
    {
    }
}
