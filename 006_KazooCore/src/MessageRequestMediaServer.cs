/*
 * Messenger message that carries a server string from its sender. It is set once in the
 * constructor and read-only afterwards.
 */
using MvvmCross.Plugins.Messenger;

namespace Kazoo.Core
{
    public class MessageRequestMediaServer : MvxMessage
    {
        public MessageRequestMediaServer(object sender, string aServer)
            : base(sender)
        {
            Server = aServer;
        }

        public string Server
        {
            get;
            private set;
        }
    }
}
