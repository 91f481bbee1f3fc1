/*
 * Messenger message that carries an ITile object, fixed at construction, to its subscribers.
 */
using MvvmCross.Plugins.Messenger;

namespace Kazoo.Core
{
    public class MessageTileSet : MvxMessage
    {
        public MessageTileSet(object aSender, ITile aTile)
            : base(aSender)
        {
            Tile = aTile;
        }

        public ITile Tile
        {
            get;
            private set;
        }
    }
}
