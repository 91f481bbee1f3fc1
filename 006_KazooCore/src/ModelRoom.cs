/*
 * Holds a standard room. The parameterless constructor leaves Room null, and nothing in the class
 * sets it afterwards.
 */
using MvvmCross.Plugins.Messenger;
using CyreTro.Os.App;

namespace Kazoo.Core
{
    public class ModelRoom : IModelRoom
    {
        public ModelRoom()
        {
        }

        public ModelRoom(IStandardRoom aRoom)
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
