namespace CyreTro.Os.App
{
    /// <summary>
    /// Username and password credentials. Password only tells whether one is set; the device's
    /// Status text and Data (such as a session token) come with them.
    /// </summary>
    public interface IPasswordCredentials : ICredentials
    {
        bool Password { get; }
        string Status { get; }
        string Data { get; }
    }
}
