/*
 * Publishes the user's folders through a watchable and adds presets to folders through the client.
 * Update fetches the folder snapshot, reads every item from index 0 to Total and pushes the
 * resulting fragment to watchers. AddTo defers its request to the watchable thread.
 */
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyreTro.TuneIn
{
    public class FolderProvider : IFolderProvider, IDisposable
    {
        readonly IWatchableThread iWatchableThread;
        readonly TuneInClient iClient;
        readonly ITagManager iTagManager;

        Watchable<IEnumerable<IFolder>> iWatchableFolders;
        IEnumerable<IFolder> iLocalFolders;

        public FolderProvider(IWatchableThread aWatchableThread,ITagManager aTagManager, TuneInClient aClient)
        {
            iWatchableThread = aWatchableThread;
            iClient = aClient;
            iTagManager = aTagManager;

            iLocalFolders = new List<IFolder>();

            // Watchers see an empty list until the first Update delivers data.
            iWatchableFolders = new Watchable<IEnumerable<IFolder>>(iWatchableThread, "TuneIn.WatchableFolders", iLocalFolders);
        }

        public IWatchable<IEnumerable<IFolder>> WatchableFolders
        {
            get
            {
                return iWatchableFolders;
            }
        }

        public void Update()
        {
            // Blocks the calling thread until the folder request completes; a failed request
            // surfaces here as an exception from Result.
            ISnapshot<IFolder> snap = iClient.UserFolders(iClient.CancellationToken).Result;

            Action<IFragment<IFolder>> action = (aFragment) =>
            {
                iLocalFolders = aFragment.Data;

                iWatchableFolders.Update(aFragment.Data);
            };

            snap.Read(0, snap.Total, iClient.CancellationToken, action, null, null);
        }

        public void AddTo(string aFolderId, IMediaDatum aMediaDatum)
        {
            Action action = () =>
            {
                // The preset id is the value of the media datum's Browse.Id tag. Wait blocks the
                // watchable thread until the request finishes.
                iClient.AddUserPreset(aFolderId, aMediaDatum[iTagManager.Browse.Id].Value, iClient.CancellationToken).Wait();
            };

            iWatchableThread.Schedule(action);
        }

        public void Dispose()
        {
            iWatchableFolders.Dispose();
        }
    }
}
