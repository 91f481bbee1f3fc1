/*
 * Messenger message carrying a media item together with its parent, which the constructor casts
 * from object.
 */
using Kazoo.Core.ValueConverters;
using MvvmCross.Plugins.Messenger;

namespace KazooAndroid
{
    public class MessageMore : MvxMessage
    {
        public MessageMore(object sender, object item) : base (sender)
        {
            MediaDatumWithParent = (MediaDatumWithParent) item;
        }

        public MediaDatumWithParent MediaDatumWithParent { get; set; }
    }
}
