/*
 * Contracts for a disposable source of named folders, each with a link, an id and a default flag.
 * The source exposes the folder list as a watchable sequence of IFolder and accepts requests to
 * add a media item to a folder chosen by id.
 */
using System;
using System.Collections.Generic;

using CyreTro.Os.App;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.TuneIn
{
    public interface IFolder
    {
        string Name
        {
            get;
            set;
        }

        string Link
        {
            get;
            set;
        }

        string Id
        {
            get;
            set;
        }

        bool isDefault
        {
            get;
            set;
        }
    }

    public interface IFolderProvider : IDisposable
    {
        IWatchable<IEnumerable<IFolder>> WatchableFolders
        {
            get;
        }

        void Update();

        void AddTo(string aFolderId, IMediaDatum aMediaDatum);
    }
}
