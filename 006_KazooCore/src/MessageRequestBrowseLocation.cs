/*
 * Messenger message that carries a location string from its sender. The value is set once in the
 * constructor.
 */
using MvvmCross.Plugins.Messenger;

namespace Kazoo.Core
{
    public class MessageRequestBrowseLocation : MvxMessage
    {
        public MessageRequestBrowseLocation(object sender, string aLocation)
            : base(sender)
        {
            Location = aLocation;
        }

        public string Location
        {
            get;
            private set;
        }
    }
}
