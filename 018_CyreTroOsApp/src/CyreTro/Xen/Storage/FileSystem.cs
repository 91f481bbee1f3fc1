/*
 * Maps the storage abstraction onto System.IO, running each call on a worker thread. The path
 * lookups here return null for a missing file or folder instead of throwing.
 * CreateLocalApplicationStorage makes sure the user data folder exists before handing it out as
 * the root IFolder.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Xen.Storage
{
    /// <summary>
    /// IFileSystem over System.IO; the app's own storage is the environment's user data folder.
    /// </summary>
    public class FileSystem : IFileSystem
    {
        private readonly IEnvironment iEnvironment;

        public FileSystem(IEnvironment aEnvironment)
        {
            iEnvironment = aEnvironment;
        }

        public char DirectorySeparator
        {
            get { return Path.DirectorySeparatorChar; }
        }

        public string Combine(params string[] aParts)
        {
            return Path.Combine(aParts);
        }

        public Task<IFolder> CreateLocalApplicationStorage()
        {
            return Task.Run<IFolder>(() =>
            {
                // CreateDirectory does nothing when the folder already exists, so repeated calls
                // keep the existing contents.
                Directory.CreateDirectory(iEnvironment.UserDataPath);
                return new FileSystemFolder(iEnvironment.UserDataPath);
            });
        }

        public Task<IFile> GetFileFromPathAsync(string aPath, CancellationToken aCancellationToken = default(CancellationToken))
        {
            // The token stops the lookup only if it is cancelled before Task.Run starts the work.
            return Task.Run<IFile>(() => File.Exists(aPath) ? new FileSystemFile(aPath) : null, aCancellationToken);
        }

        public Task<IFolder> GetFolderFromPathAsync(string aPath, CancellationToken aCancellationToken = default(CancellationToken))
        {
            return Task.Run<IFolder>(() => Directory.Exists(aPath) ? new FileSystemFolder(aPath) : null, aCancellationToken);
        }
    }
}
