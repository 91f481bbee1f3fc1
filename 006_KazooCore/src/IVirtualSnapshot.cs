/*
 * A list that raises collection-change notifications plus an ItemCached event that carries a uint.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Kazoo.Core
{
    public interface IVirtualSnapshot<T> : IList<T>, INotifyCollectionChanged
    {
        event EventHandler<uint> ItemCached;
    }
}
