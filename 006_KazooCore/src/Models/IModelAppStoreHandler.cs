/*
 * Opens store installer pages, store apps and web links, each returning a bool, and checks whether
 * an app is installed when CanQueryAppInstallationState allows it.
 */
namespace Kazoo.Core.Models
{
    public enum EStoreApp
    {
        Spotify,
    }

    public interface IModelAppStoreHandler
    {
        bool OpenStoreInstallerPage(EStoreApp aApp);
        bool OpenStoreApp(EStoreApp aApp);
        bool CanQueryAppInstallationState { get; }
        bool IsAppInstalled(EStoreApp aApp);

        bool OpenWebLink(string aUri);
    }
}
