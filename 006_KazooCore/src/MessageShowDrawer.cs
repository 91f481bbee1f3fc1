/*
 * Messenger message with no payload, so only its type and sender reach subscribers.
 */
using MvvmCross.Plugins.Messenger;

namespace Kazoo.Core
{
    public class MessageShowDrawer : MvxMessage
    {
        public MessageShowDrawer(object aSender)
            : base(aSender)
        {
        }
    }
}
