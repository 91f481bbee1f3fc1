/*
 * Runs PlaylistManager over a FileSystem in a TempFolder on a TestWatchableThread, and Open waits
 * each time for the manager's Available flag. Edits go through Call, which turns the manager's
 * success and error callbacks into a task and waits up to kTimeoutMs; Fails does the same but
 * returns the error. Disposing a manager and opening a new one on the same folder checks what was
 * kept in the files. The session test lists or browses through the media endpoint, then reads the
 * session's snapshot with Read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;
using CyreTro.Xen.Storage;
using meldaTo;
using telreRen;
using Xunit;

namespace Kazoo.Tests
{
    /// <summary>
    /// Playlists kept on the phone (011): the manager over files in a temporary folder, read back
    /// by a new manager, and browsed through the playlists endpoint's session.
    /// </summary>
    public class PlaylistManagerTests
    {
        private const int kTimeoutMs = 10000;

        // One tag manager for all: the playlists' JSON reads tags back through a shared one.
        private static readonly TagManager iTags = new TagManager();

        [Fact]
        public void PlaylistEditsAreKeptInFilesAndReadBack()
        {
            using (var temp = new TempFolder())
            using (var thread = new TestWatchableThread())
            {
                var manager = Open(thread, temp);
                var road = Call<IPlaylist>((ok, err) => manager.CreatePlaylist(Tracks("A", "B", "C"), "Road", ok, err));
                var other = Call<IPlaylist>((ok, err) => manager.CreatePlaylist(Tracks("X"), "Other", ok, err));

                road = Call<IPlaylist>((ok, err) => manager.AppendTracks(road, Tracks("D"), ok, err));
                // AppendTracks returns the updated playlist, whose track count tag now reads 4.
                Assert.Equal("4", road.MediaDatum[iTags.Audio.Tracks].Value);
                var a = road.Tracks.First();
                var c = road.Tracks.ElementAt(2);
                // From A, B, C, D, moving A with C as the target places A just after C.
                road = Call<IPlaylist>((ok, err) => manager.MoveTracks(road, new[] { a }, c, ok, err));
                Assert.Equal(new[] { "B", "C", "A", "D" }, Titles(road));
                // Deleting C leaves B, A, D. The reopened manager must show them with positions
                // renumbered 0, 1 and 2.
                road = Call<IPlaylist>((ok, err) => manager.DeleteTracks(road, new[] { c }, ok, err));
                road = Call<IPlaylist>((ok, err) => manager.UpdatePlaylist(new Playlist(road) { MediaDatum = Renamed(road.MediaDatum, "Trip") }, ok, err));
                // DeletePlaylist's success callback takes no value, so it is wrapped to complete
                // Call with true.
                Call<bool>((ok, err) => manager.DeletePlaylist(other, () => ok(true), err));
                // The first manager is disposed on its thread before reopening, so the second one
                // reads only what is in the files.
                thread.Execute(manager.Dispose);

                var reopened = Open(thread, temp);
                var playlists = reopened.WatchablePlaylists.Value.ToList();
                // Only Road remains, because deleting Other removed its file.
                var read = Assert.Single(playlists);
                Assert.Equal(road.Id, read.Id);
                Assert.Equal("Trip", read.MediaDatum[iTags.Container.Title].Value);
                Assert.Equal(new[] { "B", "A", "D" }, Titles(read));
                Assert.Equal(new uint[] { 0, 1, 2 }, read.Tracks.Select(t => t.Position));
                thread.Execute(reopened.Dispose);
            }
        }

        [Fact]
        public void SessionListsPlaylistsAndBrowsesTheirTracks()
        {
            using (var temp = new TempFolder())
            using (var thread = new TestWatchableThread())
            {
                var first = Open(thread, temp);
                Call<IPlaylist>((ok, err) => first.CreatePlaylist(Tracks("A", "B"), "Road", ok, err));
                thread.Execute(first.Dispose);

                // Read back from the files, so the tracks must know their playlist again.
                var manager = Open(thread, temp);
                var endpoint = manager.MediaEndpoint;
                var created = new TaskCompletionSource<IMediaEndpointSession>();
                // CreateSession answers through a callback, and the task lets the test wait on it.
                endpoint.CreateSession("test", s => created.SetResult(s));
                Assert.True(created.Task.Wait(kTimeoutMs));
                var session = created.Task.Result;
                var listed = new SemaphoreSlim(0);
                // The List callback releases the semaphore once the list is ready. The test
                // expects a second release when a rename rebuilds the list, and waits for it after
                // UpdatePlaylist.
                thread.Execute(() => session.List(iTags.Playlist.Playlist, () => listed.Release()));
                Assert.True(listed.Wait(kTimeoutMs));

                var datum = Assert.Single(Read(thread, session));
                Assert.Equal(iTags.Playlist.Playlist, datum.Type.First());
                Assert.Equal("Road", datum[iTags.Container.Title].Value);
                // Maps the listed datum back to the manager's playlist so it can be edited.
                var playlist = manager.GetPlaylist(datum);

                // A rename rebuilds the list.
                Call<IPlaylist>((ok, err) => manager.UpdatePlaylist(new Playlist(playlist) { MediaDatum = Renamed(datum, "Trip") }, ok, err));
                Assert.True(listed.Wait(kTimeoutMs));
                Assert.Equal("Trip", Assert.Single(Read(thread, session))[iTags.Container.Title].Value);

                var browsed = new ManualResetEventSlim();
                // Browse reuses the session: afterwards the snapshot holds the playlist's tracks
                // instead of the playlists.
                thread.Execute(() => session.Browse(datum, browsed.Set));
                Assert.True(browsed.Wait(kTimeoutMs));
                Assert.Equal(new[] { "A", "B" }, Read(thread, session).Select(d => d[iTags.Audio.Title].Value));
                thread.Execute(() => { session.Dispose(); manager.Dispose(); });
            }
        }

        [Fact]
        public void PlaylistWithoutIdIsRefusedAndLaterCommandsStillRun()
        {
            using (var temp = new TempFolder())
            using (var thread = new TestWatchableThread())
            {
                var manager = Open(thread, temp);
                var road = Call<IPlaylist>((ok, err) => manager.CreatePlaylist(Tracks("A"), "Road", ok, err));

                // The Id names the playlist's file: an empty one is refused.
                var refused = Fails((ok, err) => manager.UpdatePlaylist(new Playlist(road) { Id = "" }, ok, err));
                Assert.IsType<InvalidItemException<IPlaylist>>(refused);
                // An empty Id gives InvalidItemException and an unknown Id gives
                // ItemNotFoundException. Both come back through the error callback.
                var unknown = Fails((ok, err) => manager.UpdatePlaylist(new Playlist(road) { Id = "unknown" }, ok, err));
                Assert.IsType<ItemNotFoundException<IPlaylist>>(unknown);

                Call<IPlaylist>((ok, err) => manager.CreatePlaylist(Tracks("B"), "Next", ok, err));
                // Road and Next: the refused updates left the manager able to create playlists.
                Assert.Equal(2, manager.WatchablePlaylists.Value.Count());
                thread.Execute(manager.Dispose);
            }
        }

        /// <summary>
        /// A manager over the temporary folder, once its first load is done.
        /// </summary>
        private static PlaylistManager Open(TestWatchableThread aThread, TempFolder aTemp)
        {
            PlaylistManager manager = null;
            var available = new ManualResetEventSlim();
            IDisposable watcher = null;
            aThread.Execute(() =>
            {
                // Built on the thread, and the watcher is attached in the same call, so the
                // Available change cannot be missed.
                manager = new PlaylistManager(aThread, iTags, null, new FileSystem(aTemp), "Playlists", new Log());
                watcher = manager.Available.CreateWatcher(a => { if (a) available.Set(); });
            });
            Assert.True(available.Wait(kTimeoutMs));
            // Only the first load is waited for; the watcher is then disposed on the thread.
            aThread.Execute(watcher.Dispose);
            return manager;
        }

        private static T Call<T>(Action<Action<T>, Action<Exception>> aCall)
        {
            var done = new TaskCompletionSource<T>();
            // An error faults the task, so reading Result throws an AggregateException that holds
            // it. A second callback call would throw from SetResult.
            aCall(r => done.SetResult(r), e => done.SetException(e));
            Assert.True(done.Task.Wait(kTimeoutMs));
            return done.Task.Result;
        }

        private static Exception Fails(Action<Action<IPlaylist>, Action<Exception>> aCall)
        {
            var done = new TaskCompletionSource<Exception>();
            // A success completes with null, so an unexpected success fails the caller's IsType
            // assertion.
            aCall(r => done.SetResult(null), e => done.SetResult(e));
            Assert.True(done.Task.Wait(kTimeoutMs));
            return done.Task.Result;
        }

        private static List<IMediaDatum> Read(TestWatchableThread aThread, IMediaEndpointSession aSession)
        {
            var done = new TaskCompletionSource<IWatchableFragment<IMediaDatum>>();
            // Reads the whole snapshot, from 0 to Total, as one fragment.
            aThread.Execute(() => aSession.Snapshot.Read(0, aSession.Snapshot.Total, CancellationToken.None, f => done.SetResult(f)));
            Assert.True(done.Task.Wait(kTimeoutMs));
            return done.Task.Result.Data.ToList();
        }

        private static IEnumerable<IMediaMetadata> Tracks(params string[] aTitles)
        {
            return aTitles.Select(t =>
            {
                // Each track's id is "track:" followed by its title, so equal titles give equal
                // ids.
                var datum = new MediaDatum("track:" + t, iTags.Audio.Track);
                datum.Add(iTags.Audio.Title, t, false);
                return datum;
            }).ToList();
        }

        private static IEnumerable<string> Titles(IPlaylist aPlaylist)
        {
            return aPlaylist.Tracks.Select(t => t.MediaDatum[iTags.Audio.Title].Value);
        }

        /// <summary>
        /// The datum with its title tags set to aTitle, as the edit view renames a playlist.
        /// </summary>
        private static IMediaDatum Renamed(IMediaDatum aDatum, string aTitle)
        {
            // A copy with the same Id and types. All three title tags are then set to the new
            // title.
            var datum = new MediaDatum(aDatum, aDatum.Id, aDatum.Type.ToArray());
            datum.Add(iTags.Container.Title, aTitle, false);
            datum.Add(iTags.Playlist.Title, aTitle, false);
            datum.Add(iTags.Playlist.PlaylistTitle, aTitle, false);
            return datum;
        }
    }
}
