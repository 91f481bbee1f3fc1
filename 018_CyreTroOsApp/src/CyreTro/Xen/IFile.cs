using System.IO;
using System.Threading.Tasks;

namespace CyreTro.Xen
{
    /// <summary>
    /// A file; reading and writing its whole text are StorageExtensions over OpenAsync.
    /// </summary>
    public interface IFile
    {
        string Name { get; }
        string Path { get; }
        Task<Stream> OpenAsync(EFileAccessMode aAccessMode);
        Task DeleteAsync();
    }
}
