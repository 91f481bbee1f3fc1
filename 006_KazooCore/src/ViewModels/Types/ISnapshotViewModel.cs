/*
 * View model over a virtual snapshot, with an index list that HasIndexList guards, and loading and
 * empty flags.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Kazoo.Core.ViewModels.Types
{
    public interface ISnapshotViewModel<T> : INotifyPropertyChanged
    {
        IVirtualSnapshot<T> Snapshot { get; }
        bool HasIndexList { get; }
        IEnumerable<uint> IndexList { get; }
        bool Loading { get; }
        bool IsEmpty { get; }
    }
}
