/*
 * Declares the asynchronous, cancellable operations on a folder that the storage code returns.
 * Creating a folder opens an existing one by default, while creating a file makes the caller
 * choose the collision option. CheckExistsAsync tells a file apart from a folder and from nothing.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Xen
{
    /// <summary>
    /// A folder; names given to it may be paths relative to it.
    /// </summary>
    public interface IFolder
    {
        string Name { get; }
        string Path { get; }
        Task<IFolder> CreateFolderAsync(string aName, EFileSystemCollisionOption aOption = EFileSystemCollisionOption.OpenIfExists, CancellationToken aCancellationToken = default(CancellationToken));
        Task<IFile> CreateFileAsync(string aName, EFileSystemCollisionOption aOption, CancellationToken aCancellationToken = default(CancellationToken));
        Task<IFolder> GetFolderAsync(string aName, CancellationToken aCancellationToken = default(CancellationToken));
        Task<IFile> GetFileAsync(string aName, CancellationToken aCancellationToken = default(CancellationToken));
        Task<IEnumerable<IFile>> GetFilesAsync(CancellationToken aCancellationToken = default(CancellationToken));
        Task<EFileSystemPresence> CheckExistsAsync(string aName, CancellationToken aCancellationToken = default(CancellationToken));
    }
}
