/*
 * Simulates a player's playlist in memory, with a plain list of tracks as the single source of
 * truth. Every action runs its change through Start, edits the list and the current id, and then
 * calls Changed. Changed publishes the list with fresh positions, the current id and index, and
 * the next track. Remove and PlayAt also tell the optional Info mock what is playing. Insert calls
 * go through Run, so a failure such as a full list reaches the caller's await.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// In-memory Playlist service. Tracks get ids from 1 up, never reused. An insert into a full
    /// list fails with PlaylistFullException; an id not in the list fails with ArgumentException.
    /// Deleting the track playing stops play. Next and previous wrap round with repeat on and
    /// stop at either end without. A track that starts to play is reported by the device's Info
    /// service, when given one, and no item once that track is deleted. An absolute seek moves the
    /// device's Time service, when given one, within the track; a relative seek changes nothing.
    /// Words: tracksmax &lt;n&gt;, insert &lt;uri&gt; &lt;title words&gt; (adds at the end).
    /// </summary>
    public class ServicePlaylistMock : ServicePlaylist
    {
        /// <summary>
        /// Published view of iList; only Changed writes to it.
        /// </summary>
        private readonly MediaPresetList iTracks;
        private readonly List<MediaPresetTrack> iList = new List<MediaPresetTrack>();
        private readonly ServiceTimeMock iTime;
        private readonly ServiceInfoMock iInfo;
        /// <summary>
        /// Incremented by each Add and never decremented, so a deleted track's id is not given out
        /// again.
        /// </summary>
        private uint iNextId = 1;

        public ServicePlaylistMock(IInjectorDevice aDevice, meldaTo.ILog aLog, ServiceTimeMock aTime = null, ServiceInfoMock aInfo = null)
            : base(aDevice, aLog)
        {
            iTime = aTime;
            iInfo = aInfo;
            iTracks = new MediaPresetList(aDevice.Network);
            TracksMax = 1000;
            ProtocolInfo = "http-get:*:*:*";
            // A player's empty playlist reports Stopped.
            iTransportState.Update("Stopped");
            // Publishes the empty list with index -1 and no next track.
            Changed();
        }

        public override IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot => iTracks.Snapshot;

        public override Task Play()
        {
            return Start(() =>
            {
                // With nothing current, Play starts the first track. On an empty list the id stays
                // 0 and the state is set back to Stopped.
                if (iId.Value == 0 && iList.Count > 0)
                {
                    PlayAt(0);
                }
                iTransportState.Update(iId.Value == 0 ? "Stopped" : "Playing");
                Changed();
            });
        }

        public override Task Pause() => Start(() => iTransportState.Update("Paused"));
        public override Task Stop() => Start(() => iTransportState.Update("Stopped"));
        public override Task Previous() => Step(-1);
        public override Task Next() => Step(1);
        /// <summary>
        /// IndexOf throws ArgumentException for an unknown id, and then nothing changes.
        /// </summary>
        public override Task SeekId(IMediaPresetIdentifier aValue) => Start(() => PlayAt(IndexOf(aValue.Id)));
        /// <summary>
        /// Without a Time mock, this seek does nothing.
        /// </summary>
        public override Task SeekSecondAbsolute(uint aValue) => Start(() => iTime?.Seek(aValue));
        public override Task SeekSecondRelative(int aValue) => Start(() => { });
        public override Task SetRepeat(bool aValue) => Start(() => iRepeat.Update(aValue));
        public override Task SetShuffle(bool aValue) => Start(() => iShuffle.Update(aValue));

        public override Task<IMediaPresetIdentifier> Insert(IMediaPresetIdentifier aMediaPreset, string aUri, IMediaMetadata aMetadata)
        {
            // A null preset inserts at position 0. Otherwise the new track goes just after the
            // given track, so after a track at index 2 it lands at index 3.
            return Run(() => Add(aMediaPreset == null ? 0 : IndexOf(aMediaPreset.Id) + 1, aUri, aMetadata));
        }

        public override Task<IMediaPresetIdentifier> InsertNext(string aUri, IMediaMetadata aMetadata)
        {
            // With nothing playing, FindIndex returns -1, so the track is inserted at the start.
            return Run(() => Add(iList.FindIndex(t => t.TrackId == iId.Value) + 1, aUri, aMetadata));
        }

        public override Task<IMediaPresetIdentifier> InsertEnd(string aUri, IMediaMetadata aMetadata)
        {
            return Run(() => Add(iList.Count, aUri, aMetadata));
        }

        public override Task MakeRoomForInsert(uint aCount)
        {
            return Start(() =>
            {
                // Removes tracks from the front until the new ones fit. For example, with
                // TracksMax 1000, 999 tracks and aCount 3, it removes two tracks and leaves 997.
                // It stops once the list is empty.
                while (iList.Count > 0 && iList.Count + aCount > TracksMax)
                {
                    Remove(0);
                }
                Changed();
            });
        }

        public override Task Delete(IMediaPresetIdentifier aValue)
        {
            return Start(() =>
            {
                // Remove does not publish the change, so Changed is called after it.
                Remove(IndexOf(aValue.Id));
                Changed();
            });
        }

        public override Task DeleteAll()
        {
            return Start(() =>
            {
                iList.Clear();
                // Info is told only when something was playing, which matches what Remove does.
                if (iId.Value != 0)
                {
                    iInfo?.Play(null, false);
                }
                iId.Update(0);
                iTransportState.Update("Stopped");
                Changed();
            });
        }

        private Task<IMediaPresetIdentifier> Run(Func<IMediaPresetIdentifier> aAction)
        {
            IMediaPresetIdentifier result = null;
            // The result is captured by the closure and returned only on success. Otherwise the
            // first inner exception is thrown again, so awaiting the returned task gives
            // PlaylistFullException or ArgumentException itself.
            return Start(() => result = aAction()).ContinueWith(t => t.Status == TaskStatus.RanToCompletion ? result : throw t.Exception.InnerException);
        }

        private int IndexOf(string aId)
        {
            int index = iList.FindIndex(t => t.Id == aId);
            if (index < 0)
            {
                throw new ArgumentException("no track " + aId);
            }
            return index;
        }

        private IMediaPresetIdentifier Add(int aIndex, string aUri, IMediaMetadata aMetadata)
        {
            // The check runs before any change, so a full list stays as it was.
            if (iList.Count >= TracksMax)
            {
                throw new PlaylistFullException();
            }
            // The new track's select action seeks to it through SeekId.
            var track = new MediaPresetTrack(0, iNextId++, aUri, aMetadata, false, t => SeekId(t));
            iList.Insert(aIndex, track);
            Changed();
            return track;
        }

        private void Remove(int aIndex)
        {
            // Removing the current track clears the id, stops the transport and clears Info, just
            // as DeleteAll does.
            if (iList[aIndex].TrackId == iId.Value)
            {
                iId.Update(0);
                iTransportState.Update("Stopped");
                iInfo?.Play(null, false);
            }
            iList.RemoveAt(aIndex);
        }

        private void PlayAt(int aIndex)
        {
            // Changed runs before Info is told, so the published index and next track already
            // match the new track.
            iId.Update(iList[aIndex].TrackId);
            iTransportState.Update("Playing");
            Changed();
            iInfo?.Play(iList[aIndex], true);
        }

        private Task Step(int aBy)
        {
            return Start(() =>
            {
                // With nothing playing, the start index is -1, so Next goes to 0 and Previous to
                // -2.
                int index = iList.FindIndex(t => t.TrackId == iId.Value) + aBy;
                // Inside the list the step is taken as it is. Repeat wraps it: with 3 tracks, Next
                // from index 2 gives (3+3)%3 = 0, and Previous from index 0 gives (-1+3)%3 = 2.
                // Without repeat, going past either end stops play and leaves the current id as it
                // was.
                if (index >= 0 && index < iList.Count || iRepeat.Value && iList.Count > 0)
                {
                    PlayAt((index + iList.Count) % iList.Count);
                }
                else
                {
                    iTransportState.Update("Stopped");
                }
            });
        }

        /// <summary>
        /// Publishes the list, and where the track playing is in it and what comes after it.
        /// </summary>
        private void Changed()
        {
            int index = iList.FindIndex(t => t.TrackId == iId.Value);
            // Each track is republished with its current position, so positions stay right after
            // an insert or a delete.
            iTracks.Update(iList.Select((t, i) => t.At((uint)i, false)));
            iTracks.Update(iId.Value);
            iInfoCurrentIndex.Update(index);
            // The current track being last, or no track being current, gives no next track.
            iInfoNext.Update(new InfoMetadata(index >= 0 && index + 1 < iList.Count ? iList[index + 1] : null));
        }

        public override void Execute(IEnumerable<string> aValue)
        {
            // For example, "insert u a b" adds a track with uri u and title "a b" at the end of
            // the list. Any other first word throws NotSupportedException.
            string[] words = aValue.ToArray();
            switch (words[0].ToLowerInvariant())
            {
                case "tracksmax":
                    // This changes only later inserts; tracks already beyond the new limit stay in
                    // the list.
                    TracksMax = uint.Parse(words[1]);
                    break;
                case "insert":
                    var metadata = new MediaMetadata();
                    metadata.Add(Device.Network.TagManager.Audio.Title, string.Join(" ", words.Skip(2)));
                    metadata.Add(Device.Network.TagManager.Audio.Uri, words[1]);
                    Add(iList.Count, words[1], metadata);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
