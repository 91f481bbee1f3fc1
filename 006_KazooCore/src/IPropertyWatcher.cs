/*
 * Internal disposable watcher that is notified with a value of any type.
 */
using System;

namespace Kazoo.Core
{
    interface IPropertyWatcher : IDisposable
    {
        void Notify<T>(T aValue);
    }
}
