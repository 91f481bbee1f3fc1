// Stand-in for MvvmCross.Plugins.Messenger.MvxMessengerHub (MvvmCross 5).
using System;
using System.Collections.Generic;
using System.Linq;

namespace MvvmCross.Plugins.Messenger
{
    /// <summary>
    /// The messenger. Main-thread subscriptions are delivered through the dispatcher the host gives
    /// (the action is run inline when there is none).
    /// </summary>
    public class MvxMessengerHub : IMvxMessenger
    {
        private readonly Action<Action> iMainThread;
        private readonly List<Subscription> iSubscriptions = new List<Subscription>();

        public MvxMessengerHub(Action<Action> aMainThread = null)
        {
            iMainThread = aMainThread ?? (a => a());
        }

        /// <summary>
        /// aTag is ignored in this stub; MvvmCross keeps it on the subscription so subscriptions
        /// can be counted by tag.
        /// </summary>
        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> aDeliveryAction, MvxReference aReference = MvxReference.Weak, string aTag = null) where TMessage : MvxMessage
        {
            return Add(aDeliveryAction, aReference, false);
        }

        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> aDeliveryAction, MvxReference aReference = MvxReference.Weak, string aTag = null) where TMessage : MvxMessage
        {
            return Add(aDeliveryAction, aReference, true);
        }

        public void Publish<TMessage>(TMessage aMessage) where TMessage : MvxMessage
        {
            List<Subscription> subscriptions;
            lock (iSubscriptions)
            {
                iSubscriptions.RemoveAll(s => s.Action == null);
                // Matching by IsInstanceOfType means subscribers to a base message type also get
                // derived messages; MvvmCross's hub delivers only to subscriptions for the
                // message's exact type.
                subscriptions = iSubscriptions.Where(s => s.MessageType.IsInstanceOfType(aMessage)).ToList();
            }
            foreach (var subscription in subscriptions)
            {
                var action = subscription.Action;
                if (subscription.OnMainThread)
                {
                    // checked again when the main thread runs it, so a token disposed meanwhile ends delivery
                    iMainThread(() => { if (!subscription.Removed) action?.Invoke(aMessage); });
                }
                else
                {
                    action?.Invoke(aMessage);
                }
            }
        }

        private MvxSubscriptionToken Add<TMessage>(Action<TMessage> aDeliveryAction, MvxReference aReference, bool aOnMainThread) where TMessage : MvxMessage
        {
            Action<MvxMessage> action = m => aDeliveryAction((TMessage)m);
            var subscription = new Subscription(typeof(TMessage), action, aReference == MvxReference.Weak, aOnMainThread);
            lock (iSubscriptions)
            {
                iSubscriptions.Add(subscription);
            }
            return new MvxSubscriptionToken(action, () =>
            {
                lock (iSubscriptions)
                {
                    subscription.Removed = true;
                    iSubscriptions.Remove(subscription);
                }
            });
        }

        private sealed class Subscription
        {
            private readonly object iAction;

            public Subscription(Type aMessageType, Action<MvxMessage> aAction, bool aWeak, bool aOnMainThread)
            {
                MessageType = aMessageType;
                iAction = aWeak ? new WeakReference<Action<MvxMessage>>(aAction) : aAction;
                OnMainThread = aOnMainThread;
            }

            public Type MessageType { get; }
            public bool OnMainThread { get; }
            public bool Removed { get; set; }

            /// <summary>The subscriber's action; null once a weakly held one has been collected.</summary>
            public Action<MvxMessage> Action
            {
                get
                {
                    if (iAction is WeakReference<Action<MvxMessage>> weak)
                    {
                        return weak.TryGetTarget(out var action) ? action : null;
                    }
                    return (Action<MvxMessage>)iAction;
                }
            }
        }
    }
}
