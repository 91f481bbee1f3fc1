/*
 * Keeps each item as one file in an application storage folder, named from the item's Id plus the
 * configured extension, and reads them all back ordered by Position. Every file-system call is
 * async, but it is run through Task.Run and then blocked on with Result or Wait, so the public
 * methods are synchronous. Load deserializes each matching file and settles duplicate Ids: it
 * writes a copy made by the supplied factory and deletes the file the duplicate came from. Create,
 * Update and Delete find a file by the path MakePath builds. The optional folder watcher raises
 * Changed for changes in the folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Xen;
using CyreTro.Os.App;
using meldaTo;

namespace telreRen
{
    public class OrderedFileStorageProvider<T> : IOrderedStorageProvider<T> where T : IOrderedStorageItem
    {
        public OrderedFileStorageProvider(IFileSystem aFileSystem, string aDirectory, ILog aLog, IFolderWatcherManager aFolderWatcherManager, ISerializer<T, String> aSerializer, string aFileExtension, Func<T, T> aCreateNew)
        {
            iFileSystem = aFileSystem;

            // The constructor blocks until the storage root and the folder are available;
            // OpenIfExists reuses a folder that already exists.
            var localStorageRoot = Task.Run(() => iFileSystem.CreateLocalApplicationStorage()).Result;
            iDirectory = Task.Run(() => localStorageRoot.CreateFolderAsync(aDirectory, EFileSystemCollisionOption.OpenIfExists)).Result;

            iLog = aLog;
            iSerializer = aSerializer;

            iFileExtension = aFileExtension;

            iCreateNew = aCreateNew;

            // Without a watcher manager, Changed is never raised.
            if (aFolderWatcherManager != null)
            {
                iFolderWatcher = aFolderWatcherManager.RegisterFolderWatcher(
                    iDirectory.Path,
                    true,
                    (d) =>
                    {
                        if (Changed != null)
                        {
                            Changed(this, EventArgs.Empty);
                        }
                    }
                   );
            }
        }


        public event EventHandler<EventArgs> Changed;

        public IEnumerable<T> Load(CancellationToken aCancellationToken)
        {
            try
            {
                var playlists = new List<T>();
                if (!aCancellationToken.IsCancellationRequested)
                {
                    var files = Task.Run(() => iDirectory.GetFilesAsync(aCancellationToken)).Result;

                    // Only include files that end in playlist file extension
                    files = files.Where(f => (f.Name.EndsWith(iFileExtension)));

                    // Keep track of the absolute path for each file, so if a conflict is encountered we handle it correctly
                    var filenameMap = new Dictionary<string, string>();
                    foreach (var file in files)
                    {
                        // Cancellation stops the scan, but the items read so far are still
                        // returned.
                        if (aCancellationToken.IsCancellationRequested)
                        {
                            break;
                        }

                        try
                        {
                            // Get format playlist file name
                            var plSubPath = file.Path;

                            // Get file content
                            string playlistString = Task.Run(() => file.ReadAllTextAsync()).Result;

                            // Deserialize
                            T item = iSerializer.Deserialize(playlistString);
                            // Files that deserialize to null, or to an item whose Id is null, are
                            // logged and skipped.
                            if (item == null || item.Id == null)
                            {
                                iLog.Write(String.Format("OrderedFileStorage: Invalid json, ignoring: " + file.Path));
                                continue;
                            }

                            // The first file seen with a given Id is kept as it is.
                            if (!playlists.Any(p => p.Id == item.Id))
                            {
                                playlists.Add(item);
                            }
                            else
                            {
                                // Conflicting playlist id, decide which file to keep or write out a new file
                                var conflict = playlists.Single(p => p.Id == item.Id);
                                // This is the path recorded for the earlier item with the same Id.
                                var conflictFile = filenameMap[conflict.Id];

                                // If the new playlist matches expected filename / id we keep it and discard other file
                                if (plSubPath == MakePath(item))
                                {
                                    // The current file has the expected name, so the earlier item
                                    // is rewritten under a new Id and its old file is deleted. For
                                    // example, if b.dpl2 holding Id a was read first and a.dpl2
                                    // comes next, the item from b.dpl2 gets a new file and a.dpl2
                                    // is kept.
                                    var newConflict = FixFilename(conflict, conflictFile);

                                    playlists.Remove(conflict);
                                    playlists.Add(newConflict);
                                }
                                else
                                {
                                    // Otherwise the current file is the one with the wrong name:
                                    // its item is rewritten under a new Id, and the path recorded
                                    // for it becomes the new file.
                                    item = FixFilename(item, plSubPath);
                                    plSubPath = MakePath(item);
                                }

                                playlists.Add(item);
                            }

                            // Records which file each Id came from, so a later duplicate can find
                            // it.
                            filenameMap[item.Id] = plSubPath;
                        }
                        catch (Exception e)
                        {
                            // Errors in a single file are logged and skipped, except after
                            // cancellation is requested, when they are not logged.
                            if (!aCancellationToken.IsCancellationRequested)
                            {
                                iLog.Write(String.Format("OrderedFileStorage: Error Loading item from {0}, {1}", file.Path, e));
                            }
                        }
                    }
                }

                // OrderBy is deferred, so the sorting happens when the caller enumerates the
                // result.
                return playlists.OrderBy(p => p.Position);
            }
            catch (Exception e)
            {
                if (!aCancellationToken.IsCancellationRequested)
                {
                    iLog.Write(String.Format("OrderedFileStorage: Error Loading item from {0}, {1}", iDirectory, e));
                }
                throw;
            }
        }

        private T FixFilename(T aItem, string aExistingFile)
        {
            // FixFilename needs the factory to return an item with a different Id. The new file is
            // written before the old one is deleted, so the data is on disk under the new name
            // first.
            var @new = iCreateNew(aItem);

            Do.Assert(@new.Id != aItem.Id);
            Create(@new);

            Task.Run(() =>
            {
                var existing = iFileSystem.GetFileFromPathAsync(aExistingFile).Result;
                existing.DeleteAsync().Wait();
            }).Wait();

            return @new;
        }

        public void Create(T aItem)
        {
            Validate(aItem);

            string path = MakePath(aItem);

            // A non-null result means a file for this Id already exists, and Create refuses that
            // case.
            var file = Task.Run(() => iFileSystem.GetFileFromPathAsync(path)).Result;

            if (file != null)
            {
                throw new ItemAlreadyExistsException<T>(aItem);
            }

            // Only the last path segment is passed to CreateFileAsync, which creates the file
            // inside iDirectory; FailIfExists also throws if the file appears after the check
            // above.
            String[] pathParts = path.Split(iFileSystem.DirectorySeparator);
            string filename = pathParts.Last();

            file = Task.Run(() => iDirectory.CreateFileAsync(filename, EFileSystemCollisionOption.FailIfExists)).Result;
            Task.Run(() => file.WriteAllTextAsync(iSerializer.Serialize(aItem))).Wait();
        }

        public void Update(T aItem)
        {
            Validate(aItem);

            string path = MakePath(aItem);

            var file = Task.Run(() => iFileSystem.GetFileFromPathAsync(path)).Result;

            // Update needs an existing file and replaces its whole content with the newly
            // serialized item.
            if (file == null)
            {
                throw new ItemNotFoundException<T>(aItem);
            }

            Task.Run(() => file.WriteAllTextAsync(iSerializer.Serialize(aItem))).Wait();
        }

        public void Delete(T aItem)
        {
            Validate(aItem);

            string path = MakePath(aItem);

            var file = Task.Run(() => iFileSystem.GetFileFromPathAsync(path)).Result;

            if (file == null)
            {
                throw new ItemNotFoundException<T>(aItem);
            }

            Task.Run(() => file.DeleteAsync()).Wait();
        }

        private void Validate(T aItem)
        {
            // Null items and items with a null or empty Id are rejected before any path is built,
            // because the Id is the file name.
            if (aItem == null)
            {
                throw new ItemNullException<T>();
            }

            if (string.IsNullOrEmpty(aItem.Id))
            {
                throw new InvalidItemException<T>(aItem);
            }
        }

        private string MakePath(T aItem)
        {
            // For example, Id abc with extension .dpl2 gives abc.dpl2, which is joined onto the
            // folder path.
            String filename = String.Format("{0}{1}", aItem.Id, iFileExtension);

            return iFileSystem.Combine(new String[] { iDirectory.Path, filename });
        }

        public void Dispose()
        {
            if (iFolderWatcher != null)
            {
                iFolderWatcher.Dispose();
            }
        }

        private readonly String iFileExtension;
        private readonly ILog iLog;
        private readonly ISerializer<T, String> iSerializer;
        private readonly IDisposable iFolderWatcher;

        private readonly IFolder iDirectory;
        private readonly Func<T, T> iCreateNew;
        private readonly IFileSystem iFileSystem;
    }
}
