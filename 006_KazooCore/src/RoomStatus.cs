/*
 * Holds the name of the wanted room and, once it is found, the room itself, along with a listener
 * count and a standby flag.
 */
using System;

using CyreTro.Os.App;

namespace Kazoo.Core
{
    public class RoomStatus
    {
        private IStandardRoom iRoom;

        public RoomStatus(String aDesiredRoom)
        {
            DesiredRoom = aDesiredRoom;
            iRoom = null;
        }

        public IStandardRoom Room
        {
            get { return iRoom; }
            set
            {
                iRoom = value;
                // Assigning a room overwrites DesiredRoom with its name; assigning null clears
                // Room but keeps the last name.
                if (value != null)
                {
                    DesiredRoom = value.Name;
                }
            }
        }
        public int Listeners { get; set; }
        public string DesiredRoom { get; set; }
        public bool IsStandby { get; set; }
    }
}
