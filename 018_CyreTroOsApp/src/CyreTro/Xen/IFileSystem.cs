using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Xen
{
    /// <summary>
    /// The app's view of the device's storage.
    /// </summary>
    public interface IFileSystem
    {
        char DirectorySeparator { get; }

        string Combine(params string[] aParts);

        /// <summary>
        /// The app's own data folder, created if it is not there yet.
        /// </summary>
        Task<IFolder> CreateLocalApplicationStorage();

        /// <summary>
        /// Gives null when there is no file at the path.
        /// </summary>
        Task<IFile> GetFileFromPathAsync(string aPath, CancellationToken aCancellationToken = default(CancellationToken));

        /// <summary>
        /// Gives null when there is no folder at the path.
        /// </summary>
        Task<IFolder> GetFolderFromPathAsync(string aPath, CancellationToken aCancellationToken = default(CancellationToken));
    }
}
