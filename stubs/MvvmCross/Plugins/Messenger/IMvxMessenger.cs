// Stand-in for MvvmCross.Plugins.Messenger.IMvxMessenger (MvvmCross 5).
using System;

namespace MvvmCross.Plugins.Messenger
{
    /// <summary>
    /// Delivers each published message to the subscribers of its type, until their tokens are disposed.
    /// </summary>
    public interface IMvxMessenger
    {
        /// <summary>Delivers on the publishing thread.</summary>
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> aDeliveryAction, MvxReference aReference = MvxReference.Weak, string aTag = null) where TMessage : MvxMessage;

        /// <summary>Delivers on the main (UI) thread.</summary>
        MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> aDeliveryAction, MvxReference aReference = MvxReference.Weak, string aTag = null) where TMessage : MvxMessage;

        void Publish<TMessage>(TMessage aMessage) where TMessage : MvxMessage;
    }
}
