/*
 * Implements IFolder over a full directory path, running each operation on a worker thread through
 * Task.Run. Every name is combined with the folder's path, and each result is a new
 * FileSystemFolder or FileSystemFile over the combined path, so these objects hold no handles and
 * no state beyond the path. Unlike FileSystem's path lookups, GetFolderAsync and GetFileAsync
 * throw when the target is missing. Cancellation takes effect only before a task starts.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Xen.Storage
{
    /// <summary>
    /// A folder of FileSystem, named by its full path.
    /// </summary>
    internal class FileSystemFolder : IFolder
    {
        private readonly string iPath;

        public FileSystemFolder(string aPath)
        {
            iPath = aPath;
        }

        public string Name
        {
            get { return System.IO.Path.GetFileName(iPath); }
        }

        public string Path
        {
            get { return iPath; }
        }

        public Task<IFolder> CreateFolderAsync(string aName, EFileSystemCollisionOption aOption = EFileSystemCollisionOption.OpenIfExists, CancellationToken aCancellationToken = default(CancellationToken))
        {
            return Task.Run<IFolder>(() =>
            {
                string path = System.IO.Path.Combine(iPath, aName);
                if (Directory.Exists(path))
                {
                    // With FailIfExists an existing folder raises an IOException; with
                    // ReplaceExisting it is deleted along with its contents and recreated empty;
                    // with OpenIfExists the folder and its contents are kept.
                    if (aOption == EFileSystemCollisionOption.FailIfExists)
                    {
                        throw new IOException("Folder already exists: " + path);
                    }
                    if (aOption == EFileSystemCollisionOption.ReplaceExisting)
                    {
                        Directory.Delete(path, true);
                    }
                }
                // Also creates any missing parent folders when aName is a relative path such as
                // "a/b".
                Directory.CreateDirectory(path);
                return new FileSystemFolder(path);
            }, aCancellationToken);
        }

        public Task<IFile> CreateFileAsync(string aName, EFileSystemCollisionOption aOption, CancellationToken aCancellationToken = default(CancellationToken))
        {
            return Task.Run<IFile>(() =>
            {
                string path = System.IO.Path.Combine(iPath, aName);
                // Same collision rules as for folders: FailIfExists throws, ReplaceExisting
                // deletes the file so it is recreated empty, and OpenIfExists leaves it as it is.
                if (File.Exists(path))
                {
                    if (aOption == EFileSystemCollisionOption.FailIfExists)
                    {
                        throw new IOException("File already exists: " + path);
                    }
                    if (aOption == EFileSystemCollisionOption.ReplaceExisting)
                    {
                        File.Delete(path);
                    }
                }
                // OpenOrCreate does not truncate, so an existing file keeps its bytes; a new file
                // is left empty. The stream closes at once, and FileShare.ReadWrite lets other
                // handles stay open on the file meanwhile.
                using (new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
                {
                }
                return new FileSystemFile(path);
            }, aCancellationToken);
        }

        public Task<IFolder> GetFolderAsync(string aName, CancellationToken aCancellationToken = default(CancellationToken))
        {
            return Task.Run<IFolder>(() =>
            {
                string path = System.IO.Path.Combine(iPath, aName);
                if (!Directory.Exists(path))
                {
                    throw new DirectoryNotFoundException(path);
                }
                return new FileSystemFolder(path);
            }, aCancellationToken);
        }

        public Task<IFile> GetFileAsync(string aName, CancellationToken aCancellationToken = default(CancellationToken))
        {
            return Task.Run<IFile>(() =>
            {
                string path = System.IO.Path.Combine(iPath, aName);
                if (!File.Exists(path))
                {
                    throw new FileNotFoundException(path);
                }
                return new FileSystemFile(path);
            }, aCancellationToken);
        }

        public Task<IEnumerable<IFile>> GetFilesAsync(CancellationToken aCancellationToken = default(CancellationToken))
        {
            // Lists only the files directly in this folder, not subfolders, and builds the list
            // inside the task so the disk is read on the worker thread.
            return Task.Run<IEnumerable<IFile>>(() => Directory.GetFiles(iPath).Select(f => (IFile)new FileSystemFile(f)).ToList(), aCancellationToken);
        }

        public Task<EFileSystemPresence> CheckExistsAsync(string aName, CancellationToken aCancellationToken = default(CancellationToken))
        {
            return Task.Run(() =>
            {
                string path = System.IO.Path.Combine(iPath, aName);
                // The file test comes first, so a name that is a file reports FileExists; NotFound
                // is returned only when neither a file nor a folder exists.
                if (File.Exists(path))
                {
                    return EFileSystemPresence.FileExists;
                }
                return Directory.Exists(path) ? EFileSystemPresence.FolderExists : EFileSystemPresence.NotFound;
            }, aCancellationToken);
        }
    }
}
