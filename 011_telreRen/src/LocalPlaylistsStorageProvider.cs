using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;

using CyreTro.Os.App;

namespace telreRen
{
    /// <summary>
    /// Keeps an in-memory ordered copy of the stored playlists, publishes it through a watchable
    /// and applies queued create, update, delete and move commands to both the copy and the
    /// storage. Positions in the copy are kept contiguous from 0 after every change.
    /// </summary>
    public class LocalPlaylistsStorageProvider : IPlaylistsStorageProvider
    {
        private readonly IWatchableThread iWatchableThread;
        
        private IOrderedStorageProvider<IPlaylist> iStorage;
        
        private object iLock;
        
        private IEnumerable<IPlaylist> iCurrentPlaylists;
        
        private CancellationTokenSource iCancellationTokenSource;
        
        private Watchable<IEnumerable<IPlaylist>> iWatchablePlaylists;
        
        private bool iDisposed;

        private ICommandQueue iCommandQueue;

        private Watchable<Boolean> iAvailable;
        
        public LocalPlaylistsStorageProvider(
            IWatchableThread aWatchableThread
        ,   IOrderedStorageProvider<IPlaylist> aStorage)
        {
            iWatchableThread = aWatchableThread;
            
            iCurrentPlaylists = new List<IPlaylist>();
            iWatchablePlaylists = new Watchable<IEnumerable<IPlaylist>>(iWatchableThread, "LocalPlaylistsStorageProvider", iCurrentPlaylists);

            iStorage = aStorage;
            
            // Commands are turned into actions by GetCommandAction; unknown commands still yield
            // an action, which throws when run.
            iCommandQueue = new CommandQueue(GetCommandAction);
            // Stays false until the first load completes, then goes true; Dispose sets it back to
            // false.
            iAvailable = new Watchable<bool>(iWatchableThread, "LocalPlaylistsStorageProvier.Available", false);
            
            // Update the cache when the storage changes
            iStorage.Changed += (s, e) => Reload();
            
            // The lock must exist before Reload runs, since Reload locks on it straight away.
            iLock = new Object();
            // The first load runs in the background, so the playlists start empty and Available
            // stays false until it finishes.
            Reload();
        }

        public IWatchable<bool> Available
        {
            get
            {
                return iAvailable;
            }
        }

        public IWatchable<IEnumerable<IPlaylist>> WatchablePlaylists
        {
            get
            {
                return iWatchablePlaylists;
            }
        }
        
        public ICommandQueue CommandQueue
        {
            get
            {
                return iCommandQueue;
            }
        }
        
        #region ICommandSource Implementation

        /// <summary>
        /// Maps a command to the work it performs. A move is an update with the new position, so
        /// the update path does both the range check and the reordering.
        /// </summary>
        private Action GetCommandAction(ICommand aCommand)
        {
            // Playlist commands
            if (aCommand is IDataCommand<IPlaylist>)
            {
                var c = aCommand as IDataCommand<IPlaylist>;
                
                switch (c.Action)
                {
                case EDataAction.Create:
                    return () => CreatePlaylist(c.Data);
                case EDataAction.Update:
                    return () => UpdatePlaylist(c.Data);
                case EDataAction.Delete:
                    return () => DeletePlaylist(c.Data);
                case EDataAction.Move:
                    return () => {
                        Do.Assert(c is IMoveDataCommand<IPlaylist>);
                        if (c.Data == null)
                        {
                            throw new ItemNullException<IPlaylist>();
                        }
                        // Copies the playlist so that changing its position leaves the caller's
                        // object untouched.
                        var data = new Playlist(c.Data);
                        data.Position = (c as IMoveDataCommand<IPlaylist>).To;
                        UpdatePlaylist(data);
                    };
                default:
                    return () => { throw new CommandNotFoundException(aCommand); };
                }   
            }
            else if (aCommand is IDataCommand<ITrack>)
            {
                var c = aCommand as IDataCommand<ITrack>;
                
                switch (c.Action)
                {
                case EDataAction.Create:
                    return () => CreateTrack(c.Data);
                case EDataAction.Update:
                    return () => UpdateTrack(c.Data);
                case EDataAction.Delete:
                    return () => DeleteTrack(c.Data);
                case EDataAction.Move:
                    return () => {
                        Do.Assert(c is IMoveDataCommand<ITrack>);
                        if (c.Data == null)
                        {
                            throw new ItemNullException<ITrack>();
                        }
                        // Copies the track so that changing its position leaves the caller's
                        // object untouched.
                        var data = new Track(c.Data);
                        data.Position = (c as IMoveDataCommand<ITrack>).To;
                        UpdateTrack(data);
                    };
                default:
                    return () => { throw new CommandNotFoundException(aCommand); };
                }   
            }
            // Data commands for any other item type are not supported here.
            return () => { throw new CommandNotFoundException(aCommand); };
        }
        
        #endregion ICommandSource Implementation

        #region Refreshing against underlying store

        /// <summary>
        /// Starts a background load of the storage and cancels any load still running, so only the
        /// latest load can publish. Both storage changes and the constructor call this.
        /// </summary>
        private void Reload()
        {
            lock (iLock)
            {
                if (iCancellationTokenSource != null)
                {
                    // Cancel the previous reload task
                    iCancellationTokenSource.Cancel();
                }
                
                // Set up a new reload task
                iCancellationTokenSource = new CancellationTokenSource();
                var token = iCancellationTokenSource.Token;
                
                Task.Factory.StartNew(
      				// Run the task on its own thread - it might block while opening the underlying store
                    () => {
                        var playlists = iStorage.Load(token);
                        
                        // A newer reload cancelled this one, so its result may be stale and must
                        // not replace the cache.
                        if (token.IsCancellationRequested)
                        {
                            // Another reload task has already been queued
                            return;
                        }
                        
                        // Taken again inside the task because the outer lock is released as soon
                        // as the task is started.
                        lock (iLock)
                        {
                            // Publishes only when an id or update id differs, so watchers are not
                            // woken by reloads that change nothing.
                            if (HasChanges(iCurrentPlaylists, playlists))
                            {
                                iCurrentPlaylists = playlists;
                                UpdateWatchable(iCurrentPlaylists);
                            }
                            // Set on every completed load, even when nothing changed, so the first
                            // load always marks the store available.
                            iWatchableThread.Schedule(() => { if (!iDisposed) { iAvailable.Update(true); } });
                        }
                    }
                ,   token
                );
            }
      }
      
      // Determine whether a set of playlists is changed since the last time
      // this provider published playlists.
      private bool HasChanges(IEnumerable<IPlaylist> aPrevious, IEnumerable<IPlaylist> aNew)
      {
            // Order matters: the same playlists in a different order count as a change.
            return !aPrevious.SequenceEqual(aNew, new PlaylistsComparer());
      }
      
      // Playlists are identical if all of their ids and their update ids are identical
      private class PlaylistsComparer : IEqualityComparer<IPlaylist>
      {
            public bool Equals(IPlaylist x, IPlaylist y)
            {
                return x.Id == y.Id
                    && x.UpdateId == y.UpdateId;
            }

            public int GetHashCode(IPlaylist obj)
            {
                // Consistent with Equals because it is built only from Id and UpdateId. Throws if
                // either is null.
                return obj.Id.GetHashCode() ^ obj.UpdateId.GetHashCode();
            }
            
      }
      
      private void UpdateWatchable(IEnumerable<IPlaylist> aPlaylists)
      {
            // Only update the watchable on the watchable thread
            iWatchableThread.Schedule(() => {
                // There may be data waiting in the thread queue to update the streams
                // even after they are disposed.
                if (!iDisposed)
                {
                    // Publishes the list passed in when the update was scheduled, even if the
                    // cache has changed since.
                    iWatchablePlaylists.Update(aPlaylists);
                }
            });
      }
      
      #endregion Refreshing against underlying store

      #region Implementation of IPlaylistsProvider interface
      
      // Create a playlist
      void CreatePlaylist(IPlaylist aPlaylist)
      {
            lock (iLock)
            {
                // Check that the playlist is valid
                ValidatePlaylist(aPlaylist);
            
                // Check that the playlist doesn't already exist
                var existingPlaylists = iCurrentPlaylists.Where(p => p.Id == aPlaylist.Id);
                // Ids must be unique within the cache; later lookups use SingleOrDefault, which
                // throws on duplicates.
                if (existingPlaylists.Count() != 0)
                {
                    throw new ItemAlreadyExistsException<IPlaylist>(aPlaylist);
                }
            
                // Copy the current playlists to a set that the new playlist can be added to
                var playlists = new List<IPlaylist>(iCurrentPlaylists);
            
                // Check that the position in the playlist is in range and then insert the playlist
                // at the correct position
                if (aPlaylist.Position > playlists.Count())
                {
                    throw new ItemIndexOutOfRangeException<IPlaylist>(aPlaylist);
                }
                playlists.Insert<IPlaylist>(aPlaylist.Position, aPlaylist);
                Do.Assert(playlists.Where(p => p.Id == aPlaylist.Id).Count() == 1);

                // Update the underlying store
                var now = DateTime.Now;
                // The new playlist gets a fresh update id so the next reload sees it as changed
                // and not already published.
                iStorage.Create(new Playlist(aPlaylist) {
                    UpdateId = Guid.NewGuid().ToString(),
                    Created = now,
                    LastModified = now
                });
                
                // Fix the numbering of the playlists
                iCurrentPlaylists = RenumberPlaylists(playlists);
                UpdateWatchable(iCurrentPlaylists);
            }
      }
      
      // Update an existing playlist
      void UpdatePlaylist(IPlaylist aPlaylist)
      {
            lock (iLock)
            {
                // Check that the playlist is valid
                ValidatePlaylist(aPlaylist);
                
                // Check that the playlist exists
                var existingPlaylist = GetExistingPlaylist(aPlaylist);

                // Check that the new playlist's position is in range                
                if (aPlaylist.Position >= iCurrentPlaylists.Count())
                {
                    throw new ItemIndexOutOfRangeException<IPlaylist>(aPlaylist);
                }

                // Set the new playlist's update id, remove the existing playlist, add the new
                // one and ensure that there are no other duplicates of this playlist.
                var newPlaylist = new Playlist(aPlaylist) {
                    UpdateId = Guid.NewGuid().ToString(),
                    LastModified = DateTime.Now
                };
                var playlists = new List<IPlaylist>(iCurrentPlaylists);
                // Removes the cached instance found by id, which may differ from the object passed
                // in.
                playlists.Remove(existingPlaylist);
                playlists.Insert<IPlaylist>(newPlaylist.Position, newPlaylist);
                Do.Assert(playlists.Where(p => p.Id == aPlaylist.Id).Count() == 1);

                // Update the underlying store
                iStorage.Update(newPlaylist);
                
                // Fix the numbering of the playlists
                iCurrentPlaylists = RenumberPlaylists(playlists);
                UpdateWatchable(iCurrentPlaylists);
            }
      }

      // Delete an existing playlist
      void DeletePlaylist(IPlaylist aPlaylist)
      {
            lock (iLock)
            {
                // Check that the playlist exists
                ValidatePlaylist(aPlaylist);
                GetExistingPlaylist(aPlaylist);
                
                var playlists = new List<IPlaylist>(iCurrentPlaylists);
                // Removes the cached instance found by id, which may differ from the object passed
                // in.
                playlists.Remove(iCurrentPlaylists.First(p => p.Id == aPlaylist.Id));
                Do.Assert(playlists.Where(p => p.Id == aPlaylist.Id).Count() == 0);
                
                // Update the underlying storage
                var now = DateTime.Now;
                // The storage receives the caller's data with a fresh update id, not the cached
                // instance.
                var deletedPlaylist = new Playlist(aPlaylist) {
                    UpdateId = Guid.NewGuid().ToString(),
                    LastModified = now
                };
                iStorage.Delete(deletedPlaylist);
                
                // Fix the numbering of the playlists
                iCurrentPlaylists = RenumberPlaylists(playlists);
                UpdateWatchable(iCurrentPlaylists);
            }
      }
      
      // Create a track in an existing playlist
      void CreateTrack(ITrack aTrack)
      {
            // Check that the track is valid and that its playlist exists
            ValidateTrack(aTrack);
            var existingPlaylist = GetExistingPlaylist(aTrack);
            
            // Check that the track's position is in range
            if (aTrack.Position > existingPlaylist.Tracks.Count())
            {
                throw new ItemIndexOutOfRangeException<ITrack>(aTrack);
            }
            
            // Check that the track doesn't already exist
            if (existingPlaylist.Tracks.Any(t => t.Id == aTrack.Id))
            {
                throw new ItemAlreadyExistsException<ITrack>(aTrack);
            }
            
            var tracks = new List<ITrack>(existingPlaylist.Tracks);
            Do.Assert(aTrack.Position <= tracks.Count);
            tracks.Insert<ITrack>(aTrack.Position, aTrack);
            
            // The playlist update will take care of updating the update id and last modified datetime
            UpdatePlaylist(new Playlist(existingPlaylist) {
                Tracks = RenumberTracks(tracks)
            });
      }

      // Update a track in an existing playlist
      void UpdateTrack(ITrack aTrack)
      {
            // Check that the compoent playlist and the track itself exist
            ValidateTrack(aTrack);
            var existingPlaylist = GetExistingPlaylist(aTrack);
            var existingTrack = GetExistingTrack(aTrack);
            
            // Uses the same bound as UpdatePlaylist because the list keeps its length after the
            // track is moved.
            if (aTrack.Position >= existingPlaylist.Tracks.Count())
            {
                throw new ItemIndexOutOfRangeException<ITrack>(aTrack);
            }
            
            var tracks = new List<ITrack>(existingPlaylist.Tracks);
            Do.Assert(tracks.Remove(existingTrack));
            tracks.Insert<ITrack>(aTrack.Position, aTrack);
            
            // The playlist update will take care of updating the update id and last modified datetime
            UpdatePlaylist(new Playlist(existingPlaylist) {
                Tracks = RenumberTracks(tracks)
            });
      }
      
      // Delete a track from an existing playlist
      void DeleteTrack(ITrack aTrack)
      {
            // Check that the compoent playlist and the track itself exist
            ValidateTrack(aTrack);
            var existingPlaylist = GetExistingPlaylist(aTrack);
            var existingTrack = GetExistingTrack(aTrack);
   
            var tracks = new List<ITrack>(existingPlaylist.Tracks);
            Do.Assert(tracks.Remove(existingTrack));
            
            // The playlist update will take care of updating the update id and last modified datetime
            UpdatePlaylist(new Playlist(existingPlaylist) {
                Tracks = RenumberTracks(tracks)
            });
      }
      
      // Get an existing ITrack from the stored playlists, ready to update, move or delete
      private ITrack GetExistingTrack(ITrack aTrack)
      {
            ValidateTrack(aTrack);
            
            // Retrieve the playlist
            var component = GetExistingPlaylist(aTrack);
            
            // Retrieve the track
            var track = component.Tracks.SingleOrDefault(t => t.Id == aTrack.Id);
            if (track == null)
            {
                throw new ItemNotFoundException<ITrack>(aTrack);
            }
            
            return track;
      }
      
      // Get the currently stored playlist that is associated with this track
      private IPlaylist GetExistingPlaylist(ITrack aTrack)
      {
            ValidateTrack(aTrack);
            var playlist = GetExistingPlaylist(aTrack.Playlist);
            
            if (aTrack.Position > playlist.Tracks.Count())
            {
                throw new ItemIndexOutOfRangeException<ITrack>(aTrack);
            }
            
            return playlist;
      }
      
      // Get the currently stored playlist with this ID
      private IPlaylist GetExistingPlaylist(IPlaylist aPlaylist)
      {
            ValidatePlaylist(aPlaylist);
            
            var playlist = iCurrentPlaylists.SingleOrDefault(p => p.Id == aPlaylist.Id);
            if (playlist == null)
            {
                throw new ItemNotFoundException<IPlaylist>(aPlaylist);
            }
            
            return playlist;
      }
      
      // Check that an ITrack is valid for use
      private void ValidateTrack(ITrack aTrack)
      {
            // Check that the track was supplied
            if (aTrack == null)
            {
                throw new ItemNullException<ITrack>();
            }

            if (String.IsNullOrEmpty(aTrack.Id))
            {
                throw new InvalidItemException<ITrack>(aTrack);
            }
      }

      // Check that an IPlaylist is valid for use
      private void ValidatePlaylist(IPlaylist aPlaylist)
      {
            if (aPlaylist == null)
            {
                throw new ItemNullException<IPlaylist>();
            }
            
            if (String.IsNullOrEmpty(aPlaylist.Id))
            {
                throw new InvalidItemException<IPlaylist>(aPlaylist);
            }
      }
      
      // Normalise the positions of the specified playlists and update the underlying storage
      // to reflect their new positions
      private IEnumerable<IPlaylist> RenumberPlaylists(IEnumerable<IPlaylist> aPlaylists)
      {
            // Renumber the playlists
            var renumberedPlaylists = new List<IPlaylist>();
            uint position = 0;
            foreach(var playlist in aPlaylists)
            {
                IPlaylist renumberedPlaylist = playlist;
                if (playlist.Position != position)
                {
                    renumberedPlaylist = new Playlist(playlist) {
                        Position = position,
                        UpdateId = Guid.NewGuid().ToString()
                    };
                    iStorage.Update(renumberedPlaylist);
                }
                position++;
                renumberedPlaylists.Add(renumberedPlaylist);
            }
            return renumberedPlaylists.AsEnumerable();
      }
      
      // Normalise the positions of the specified tracks, but don't update the tracks, as
      // that will be taken care of when the playlist that contains these tracks is updated.
      private IList<ITrack> RenumberTracks(IList<ITrack> aTracks)
      {
            // Renumber the tracks
            var renumberedTracks = new List<ITrack>();
            uint position = 0;
            foreach(var track in aTracks)
            {
                if (track.Position != position)
                {
                    renumberedTracks.Add(new Track(track) {
                        Position = position
                    });
                }
                else
                {
                    renumberedTracks.Add(track);
                }
                position++;
            }
            return renumberedTracks;
      }
      
      #endregion Implementation of IPlaylistProvider interface

      #region IDisposable Implementation

        /// <summary>
        /// Runs on the watchable thread so it is ordered after any updates already scheduled.
        /// Calling it a second time trips the assertion.
        /// </summary>
        public void Dispose()
        {
            iWatchableThread.Execute(() => {
                Do.Assert(!iDisposed);
                iDisposed = true;
                iWatchablePlaylists.Dispose();
                // Watchers see the store become unavailable before the watchable is disposed.
                iAvailable.Update(false);
                iAvailable.Dispose();
                iCommandQueue.Dispose();
            });
        }
        
        #endregion IDisposable Implementation
    }
    
}
