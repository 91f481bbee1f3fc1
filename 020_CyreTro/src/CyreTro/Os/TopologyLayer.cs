using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Base of the topology layers that make one item of their own for each item of the layer
    /// below. The layer watches the one below on the network thread; an item is listed once it is
    /// made, which may wait for proxies, and is dropped and ended when its item below goes, or
    /// when the layer is disposed.
    /// </summary>
    public abstract class TopologyLayer<TIn, TOut> : IUnorderedWatcher<TIn>, IDisposable
    {
        protected readonly meldaTo.ILog iLog;
        private readonly ITopologyNetwork iNetwork;
        private readonly WatchableUnordered<TOut> iItems;
        private readonly Dictionary<TIn, TOut> iMade;
        private readonly Dictionary<TIn, CancellationTokenSource> iPending;
        private IWatchableUnordered<TIn> iBelow;

        protected TopologyLayer(ITopologyNetwork aNetwork, Func<IWatchableUnordered<TIn>> aBelow, meldaTo.ILog aLog)
        {
            iNetwork = aNetwork;
            iLog = aLog;
            iItems = new WatchableUnordered<TOut>(aNetwork);
            iMade = new Dictionary<TIn, TOut>();
            iPending = new Dictionary<TIn, CancellationTokenSource>();
            aNetwork.Execute(() =>
            {
                iBelow = aBelow();
                iBelow.AddWatcher(this);
            });
        }

        public ITopologyNetwork Network
        {
            get { return iNetwork; }
        }

        protected IWatchableUnordered<TOut> Items
        {
            get { return iItems; }
        }

        /// <summary>
        /// Makes the item for one below and hands it to aMade, at once or once what it needs has
        /// come. Once aCancel is cancelled, aMade must not be called, and what was made so far
        /// is ended. Runs on the network thread.
        /// </summary>
        protected abstract void Create(TIn aItem, Action<TOut> aMade, CancellationToken aCancel);

        /// <summary>
        /// Ends an item, after it has left the list.
        /// </summary>
        protected virtual void Destroy(TOut aItem)
        {
            (aItem as IDisposable)?.Dispose();
        }

        public void UnorderedOpen()
        {
        }

        public void UnorderedInitialised()
        {
        }

        public void UnorderedClose()
        {
        }

        public void UnorderedAdd(TIn aItem)
        {
            var cancel = new CancellationTokenSource();
            iPending.Add(aItem, cancel);
            Create(aItem, made =>
            {
                iPending.Remove(aItem);
                iMade.Add(aItem, made);
                iItems.Add(made);
            }, cancel.Token);
        }

        public void UnorderedRemove(TIn aItem)
        {
            CancellationTokenSource cancel;
            TOut made;
            if (iPending.TryGetValue(aItem, out cancel))
            {
                iPending.Remove(aItem);
                cancel.Cancel();
            }
            else if (iMade.TryGetValue(aItem, out made))
            {
                iMade.Remove(aItem);
                iItems.Remove(made);
                Destroy(made);
            }
        }

        public virtual void Dispose()
        {
            iNetwork.Execute(() =>
            {
                iBelow.RemoveWatcher(this);
                foreach (TIn item in iPending.Keys.Concat(iMade.Keys).ToArray())
                {
                    UnorderedRemove(item);
                }
                iItems.Dispose();
            });
        }
    }
}
