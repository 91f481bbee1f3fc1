/*
 * Messenger message that carries a standard room, fixed at construction, to subscribers of this
 * message type.
 */
using MvvmCross.Plugins.Messenger;
using CyreTro.Os.App;

namespace Kazoo.Core
{
    public class MessageGroup : MvxMessage
    {
        public MessageGroup(object aSender, IStandardRoom aRoom)
            : base(aSender)
        {
            Room = aRoom;
        }

        public IStandardRoom Room
        {
            get;
            private set;
        }
    }
}
