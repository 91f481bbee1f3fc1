/*
 * Messenger message that carries a standard room, with the same shape as MessageGroup. Because it
 * is a separate type, subscribers can tell the two apart.
 */
using MvvmCross.Plugins.Messenger;
using CyreTro.Os.App;

namespace Kazoo.Core
{
    public class MessageRoomSet : MvxMessage
    {
        public MessageRoomSet(object aSender, IStandardRoom aRoom)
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
