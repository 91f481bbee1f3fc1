namespace CyreTro.Xen
{
    /// <summary>
    /// Where the platform keeps the app and its data.
    /// </summary>
    public interface IEnvironment
    {
        string AppPath { get; }

        /// <summary>
        /// The folder that holds the user's data for this app.
        /// </summary>
        string UserDataPath { get; }
    }
}
