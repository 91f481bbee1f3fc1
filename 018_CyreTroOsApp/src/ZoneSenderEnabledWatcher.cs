/*
 * Turns a room's zone sender, and that sender's CanAddListeners flag, into enabled and disabled
 * callbacks. It watches the sender watchable and moves its flag subscription to each new sender
 * value. The flag callbacks fire enabled when the flag becomes true and disabled when a true flag
 * changes or closes.
 */
using System;

namespace CyreTro.Os.App
{
    internal class ZoneSenderEnabledWatcher : IWatcher<IZoneSender>, IWatcher<bool>, IDisposable
    {
        private IWatchable<IZoneSender> sender;
        private Action<IZoneSender> enabled;
        private Action<IZoneSender> disabled;
        /// <summary>
        /// The sender whose flag is currently watched; the flag's ItemClose reports it instead of
        /// re-reading the watchable.
        /// </summary>
        private IZoneSender current;

        public ZoneSenderEnabledWatcher(IWatchable<IZoneSender> sender, Action<IZoneSender> enabled, Action<IZoneSender> disabled)
        {
            this.sender = sender;
            this.enabled = enabled;
            this.disabled = disabled;
            sender.AddWatcher(this);
        }

        public void ItemOpen(string aId, IZoneSender aValue)
        {
            current = aValue;
            aValue.CanAddListeners.AddWatcher(this);
        }

        public void ItemUpdate(string aId, IZoneSender aValue, IZoneSender aPrevious)
        {
            // The old flag is unhooked before current is replaced, so any close callback raised by
            // the removal still sees the previous sender.
            aPrevious.CanAddListeners.RemoveWatcher(this);
            current = aValue;
            aValue.CanAddListeners.AddWatcher(this);
        }

        public void ItemClose(string aId, IZoneSender aValue)
        {
            aValue.CanAddListeners.RemoveWatcher(this);
        }

        public void ItemOpen(string aId, bool aValue)
        {
            if (aValue)
            {
                enabled(sender.Value);
            }
        }

        /// <summary>
        /// A true-to-true update calls disabled then enabled; false-to-false does nothing.
        /// </summary>
        public void ItemUpdate(string aId, bool aValue, bool aPrevious)
        {
            if (aPrevious)
            {
                disabled(sender.Value);
            }
            if (aValue)
            {
                enabled(sender.Value);
            }
        }

        public void ItemClose(string aId, bool aValue)
        {
            if (aValue)
            {
                disabled(current);
            }
        }

        /// <summary>
        /// Only the registration on the sender watchable is removed here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                sender.RemoveWatcher(this);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
