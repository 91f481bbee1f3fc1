// Stand-in for MvvmCross.Plugins.Messenger.MvxSubscriptionToken (MvvmCross 5).
using System;

namespace MvvmCross.Plugins.Messenger
{
    /// <summary>A subscription: disposing it ends the deliveries. It keeps the subscriber's action alive.</summary>
    public sealed class MvxSubscriptionToken : IDisposable
    {
        private readonly object iAction;
        private Action iUnsubscribe;

        internal MvxSubscriptionToken(object aAction, Action aUnsubscribe)
        {
            iAction = aAction;
            iUnsubscribe = aUnsubscribe;
        }

        public void Dispose()
        {
            iUnsubscribe?.Invoke();
            iUnsubscribe = null;
        }
    }
}
