/*
 * Messenger message with no payload; its type and sender alone signal the event.
 */
using MvvmCross.Plugins.Messenger;

namespace Kazoo.Core.Messages
{
    public class SpotifyTileSelectedMessage : MvxMessage
    {
        public SpotifyTileSelectedMessage(object sender) : base(sender)
        {
        }
    }
}
