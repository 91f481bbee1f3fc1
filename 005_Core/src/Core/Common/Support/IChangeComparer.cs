/*
 * Extends IEqualityComparer with a separate state-change test and a matching state hash.
 */
using System.Collections.Generic;

namespace Core.Common.Support
{
    public interface IChangeComparer<T> : IEqualityComparer<T>
    {
        bool StateChanged(T x, T y);

        int GetStateHashCode(T obj);
    }
}
