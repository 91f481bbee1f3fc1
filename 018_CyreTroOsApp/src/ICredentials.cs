namespace CyreTro.Os.App
{
    /// <summary>
    /// A snapshot of the credentials a device holds for one streaming service.
    /// </summary>
    public interface ICredentials
    {
        ECredentialsType Type { get; }
        /// <summary>
        /// False until the device has reported the credentials.
        /// </summary>
        bool Active { get; }
        bool Enabled { get; }
        bool Available { get; }
        string Username { get; }
    }
}
