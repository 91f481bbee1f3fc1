namespace CyreTro.Os.Support
{
    /// <summary>
    /// The host's HTTP server for serving local files to players. The app offers none, so it has no members.
    /// </summary>
    public interface ISupportHttpServer
    {
    }
}
