/*
 * Tracks whether a room is currently among a sender room's listeners, along with its standby and
 * info state, and raises PropertyChanged by hand for InGroup, IsStandby and RoomInfo. Each new
 * zone sender replaces the previous listener watcher, so membership always reflects the latest
 * sender. Dispose releases the listener, sender and standby watchers, then the info wrapper and
 * its controller.
 */
using System;
using System.ComponentModel;

using CyreTro.Os.App;

namespace Kazoo.Core
{
    public class RoomItemInGroup : IDisposable, INotifyPropertyChanged
    {
        private readonly IStandardRoomInfo iInfo;
        private readonly RoomInfo iInfoWatcher;
        private readonly IDisposable iSenderWatcher;
        private readonly IDisposable iStandbyWatcher;
        private IDisposable iListenersWatcher;
        private bool inGroup;
        private bool disposed;

        public RoomItemInGroup(IStandardRoom aSenderRoom, IStandardRoom aRoom)
        {
            Room = aRoom;
            iSenderWatcher = aSenderRoom.ZoneSender.CreateWatcher(s =>
            {
                // Update InGroup property
                if (iListenersWatcher != null)
                {
                    // The old sender's listener watcher is disposed before a new one is made, so
                    // stale listener lists stop arriving.
                    iListenersWatcher.Dispose();
                    iListenersWatcher = null;
                }

                iListenersWatcher = s.Listeners.CreateWatcher(rooms =>
                {
                    // Membership is recomputed from scratch for every list: with listeners A and B
                    // and aRoom B, InGroup becomes true; an empty list makes it false.
                    inGroup = false;
                    foreach (IStandardRoom room in rooms)
                    {
                        inGroup |= (room == aRoom);
                    }
                    this.RaisePropertyChanged("InGroup");
                });
            });
            iStandbyWatcher = aRoom.Standby.CreateWatcher(standby =>
            {
                // The property is set before the event is raised, so handlers read the new value.
                IsStandby = standby == EStandby.eAllInStandby;
                this.RaisePropertyChanged("IsStandby");
            });
            iInfo = aRoom.CreateInfoController();
            iInfoWatcher = new RoomInfo(iInfo,
                () => RaisePropertyChanged("RoomInfo"),
                () => RaisePropertyChanged("RoomInfo"),
                () => RaisePropertyChanged("RoomInfo"),
                () => RaisePropertyChanged("RoomInfo"));
        }

        public void Dispose()
        {
            disposed = true;
            if (iListenersWatcher != null)
            {
                iListenersWatcher.Dispose();
                iListenersWatcher = null;
            }
            iSenderWatcher.Dispose();
            iStandbyWatcher.Dispose();
            iInfoWatcher.Dispose();
            iInfo.Dispose();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IStandardRoom Room { get; private set; }
        public IRoomInfo RoomInfo
        {
            get { return iInfoWatcher == null ? null : iInfoWatcher; }
        }
        public bool InGroup { get { return inGroup; } }
        public bool IsStandby { get; private set; }

        private void RaisePropertyChanged(string aPropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(aPropertyName));
            }
        }
    }
}
