/*
 * Persists the view-state tree as JSON text in viewstateV2.json, inside a ViewState folder of
 * local application storage. The file is opened once in the constructor. Load reads and parses it
 * synchronously and falls back to a fresh default state. Save serialises on the caller's thread
 * and writes in the background. Reads and writes lock on the file object.
 */
using System;
using System.Threading.Tasks;
using CyreTro.Xen;
using meldaTo;

namespace Kazoo.Core.Models
{
    public class ViewStateStorage
    {
        private readonly ILog iLog;
        private readonly IFile iFile;

        public ViewStateStorage(ILog aLog, IFileSystem aFileSystem)
        {
            iLog = aLog.With("ViewStateStorage", "ViewStateStorage");
            // Blocks until the storage file is opened or created; the async work runs on the
            // thread pool.
            iFile = Task.Run(() => OpenOrCreate(aFileSystem)).Result;
        }

        public IModelViewState Load()
        {
            string fileContent = Task.Run(() =>
            {
                lock (iFile)
                {
                    return iFile.ReadAllTextAsync();
                }
            }).Result;

            iLog.Write(string.Format("Loaded saved view state: {0}", fileContent));
            if (!string.IsNullOrWhiteSpace(fileContent))
            {
                try
                {
                    var viewState = ModelViewState.Load(fileContent);
                    // Older versions are rejected. Empty text, parse errors and old versions all
                    // fall back to a fresh state at kDefaultVersion.
                    if (viewState.Version >= KazooModelViewState.kDefaultVersion)
                    {
                        return viewState;
                    }

                    iLog.Write(string.Format("Loaded view state of version: {0}, which is lower than expected version: {1}",
                        viewState.Version, KazooModelViewState.kDefaultVersion));
                }
                catch (Exception e)
                {
                    iLog.Write(string.Format("Error parsing saved view state: {0}", e));
                }
            }

            return new KazooModelViewState {Version = KazooModelViewState.kDefaultVersion};
        }

        public void Save(IModelViewState aViewState)
        {
            try
            {
                var stateString = aViewState.Serialise();
                // The write is started on the thread pool and not awaited, so Save returns before
                // the file is written. Serialisation runs on the caller's thread, so its
                // exceptions reach the catch below.
                Task.Run(() =>
                {
                    lock (iFile)
                    {
                        iFile.WriteAllTextAsync(stateString).Wait();
                    }
                });
            }
            catch (Exception e)
            {
                iLog.Write(string.Format("Error saving view state: {0}", e));
            }
        }

        private static async Task<IFile> OpenOrCreate(IFileSystem aFileSystem)
        {
            var root = await aFileSystem.CreateLocalApplicationStorage().ConfigureAwait(false);
            var folder = await root.CreateFolderAsync("ViewState", EFileSystemCollisionOption.OpenIfExists).ConfigureAwait(false);
            // OpenIfExists keeps any existing folder and file content.
            return await folder.CreateFileAsync("viewstateV2.json", EFileSystemCollisionOption.OpenIfExists).ConfigureAwait(false);
        }
    }
}
