/*
 * Search state model with the current profile, a stream of search terms, and visible and searching
 * flags. Each of these is changed through its own method rather than a property setter.
 */
using System;
using CyreTro.Os.App;

namespace Kazoo.Core
{
    public interface IModelSearch
    {
        IWatchable<ISearchProfile> CurrentProfile { get; }
        IObservable<string> WhenSearchChanges { get; }
        void SetSearchChanged(string newSearchTerm);
        IWatchable<bool> Visible { get; }
        void SetVisible(bool aVisible);
        IWatchable<bool> Searching { get; }
        void SetSearching(bool aSearching);
    }
}
