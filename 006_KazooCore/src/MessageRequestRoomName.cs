/*
 * Messenger message that carries a room name string, set once at construction and read-only
 * afterwards.
 */
using MvvmCross.Plugins.Messenger;

namespace Kazoo.Core
{
    public class MessageRequestRoomName : MvxMessage
    {
        public MessageRequestRoomName(object aSender, string aRoom)
            : base(aSender)
        {
            Room = aRoom;
        }

        public string Room
        {
            get;
            private set;
        }
    }
}
