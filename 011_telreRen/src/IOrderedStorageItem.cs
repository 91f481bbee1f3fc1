/*
 * The common shape of stored, positioned items, including UpdateId, which the playlists session
 * compares to detect changes.
 */
using System;

namespace telreRen
{
    public interface IOrderedStorageItem
    {
        string Id { get; }

        string UpdateId { get; }

        uint Position { get; }

        DateTime Created { get; }

        DateTime LastModified { get; }

        Version Version { get; }
    }
}
