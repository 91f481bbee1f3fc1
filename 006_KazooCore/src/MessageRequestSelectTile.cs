/*
 * Messenger message that carries a tile as a string. MessageTileSet, by contrast, carries an ITile
 * object.
 */
using CyreTro.Os.App;
using MvvmCross.Plugins.Messenger;

namespace Kazoo.Core
{
    public class MessageRequestSelectTile : MvxMessage
    {
        public MessageRequestSelectTile(object aSender, string aTile)
            : base(aSender)
        {
            Tile = aTile;
        }

        public string Tile
        {
            get;
            private set;
        }
    }
}
