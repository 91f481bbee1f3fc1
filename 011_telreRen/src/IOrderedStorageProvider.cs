/*
 * Storage for items of type T: Load enumerates them under a cancellation token, Create, Update and
 * Delete change them, and Changed is an event.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace telreRen 
{
    public interface IOrderedStorageProvider<T> : IDisposable
    {
        event EventHandler<EventArgs> Changed;

        IEnumerable<T> Load(CancellationToken aCancellationToken);
        void Create(T aItem);
        void Update(T aItem);
        void Delete(T aItem);
    }
}
