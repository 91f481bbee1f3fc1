using CyreTro.Os.App;

namespace StreamingService
{
    /// <summary>
    /// The app's stored sign-in choices for the username and password services: whether each uses
    /// the default credentials, and the username and password to use otherwise.
    /// </summary>
    public interface IStreamingServiceCredentials
    {
        IWatchable<bool> TidalDefaultCredentials { get; }
        IWatchable<string> TidalUsername { get; }
        IWatchable<string> TidalPassword { get; }
        IWatchable<bool> QobuzDefaultCredentials { get; }
        IWatchable<string> QobuzUsername { get; }
        IWatchable<string> QobuzPassword { get; }
        IWatchable<bool> TuneInDefaultCredentials { get; }
        IWatchable<string> TuneInUsername { get; }
        IWatchable<string> TuneInPassword { get; }
        IWatchable<bool> LorvoNorDefaultCredentials { get; }
        IWatchable<string> LorvoNorUsername { get; }
        IWatchable<string> LorvoNorPassword { get; }
    }
}
