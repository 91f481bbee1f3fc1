using System.IO;
using System.Threading.Tasks;

namespace CyreTro.Xen.Storage
{
    /// <summary>
    /// A file of FileSystem, named by its full path.
    /// </summary>
    internal class FileSystemFile : IFile
    {
        private readonly string iPath;

        public FileSystemFile(string aPath)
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

        /// <summary>
        /// Read shares the file with other readers and writers; ReadWrite creates a missing file.
        /// </summary>
        public Task<Stream> OpenAsync(EFileAccessMode aAccessMode)
        {
            return Task.Run<Stream>(() => aAccessMode == EFileAccessMode.Read
                ? new FileStream(iPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)
                : new FileStream(iPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read));
        }

        public Task DeleteAsync()
        {
            return Task.Run(() => File.Delete(iPath));
        }
    }
}
