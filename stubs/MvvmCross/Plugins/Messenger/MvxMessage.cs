// Stand-in for MvvmCross.Plugins.Messenger.MvxMessage (MvvmCross 5).
using System;

namespace MvvmCross.Plugins.Messenger
{
    /// <summary>A message sent through the messenger; it names who sent it.</summary>
    public abstract class MvxMessage
    {
        protected MvxMessage(object aSender)
        {
            Sender = aSender ?? throw new ArgumentNullException(nameof(aSender));
        }

        public object Sender { get; private set; }
    }
}
