using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;
using Kazoo.Core;
using Kazoo.Core.Playlists;
using Kazoo.Core.ValueConverters;
using Kazoo.Core.ViewModels.Types;
using MvvmCross.Core.ViewModels;
using Xunit;
using static Kazoo.Tests.ViewModelTests1;

namespace Kazoo.Tests
{
    /// <summary>
    /// A phone playlist's rule over the booted core in mocking mode, opened from My Playlists as the
    /// app opens it (its jobs run from their screens in PlaylistScreenTests), and the home screen's
    /// My Music tiles.
    /// </summary>
    [Collection("Mvx")]
    public class MyMusicViewModelTests
    {
        [Fact]
        public void ARenameAfterATrackDeleteKeepsTheTrackCountAndShowsTheNewName()
        {
            using (var core = new BootedCore())
            {
                ITagManager tags = core.Model.TagManager;
                var edit = OpenMix(core);
                IPlaylistItem one = core.WaitFor(() => edit.PlaylistSnapshot.FirstOrDefault(i => !(i is IPlaylistAlbum)), i => i != null);

                Execute(core, edit.CommandTrackDelete, new List<IPlaylistItem> { one });
                Assert.Equal("Two", Tracks(core, "Two"));
                Execute(core, edit.CommandPlaylistRename, "Road Trip");
                IMediaDatum stored = core.WaitFor(() => core.Model.PlaylistManager.WatchablePlaylists.Value.Single().MediaDatum, d => d[tags.Playlist.Title].Value == "Road Trip");
                Assert.Equal("1", stored[tags.Audio.Tracks].Value);
                Assert.Equal("Road Trip", core.WaitFor(() => Text(new MediaMetadataTitleValueConverter(), edit.Metadata), t => t == "Road Trip"));
            }
        }

        [Fact]
        public void TwoMediaServersOfOneNameEachHaveTheirMyMusicTile()
        {
            using (var core = new BootedCore())
            {
                core.Run("network create kitchen-1 Kitchen Playlist\nnetwork createserver nas-1 Music\nnetwork createserver nas-2 Music");
                var home = Load<KazooViewModel>(core);
                Assert.Equal(2, core.WaitFor(() => home.Tiles.Count(t => t.Tile is MyMusicTile), n => n == 2));
            }
        }

        [Fact]
        public void DeletingEveryTrackLeavesTheEditorNotBusy()
        {
            using (var core = new BootedCore())
            {
                var edit = OpenMix(core);
                var all = core.WaitFor(() => edit.PlaylistSnapshot.Where(i => !(i is IPlaylistAlbum)).ToList(), l => l.Count == 2);
                // The list reads the snapshot on each change, as the editor's list binding does.
                var shown = new List<int>();
                edit.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(edit.PlaylistSnapshot)) lock (shown) shown.Add(edit.PlaylistSnapshot.Count); };

                Execute(core, edit.CommandTrackDelete, all);
                Assert.Equal(0, core.WaitFor(() => { lock (shown) return shown.LastOrDefault(-1); }, c => c == 0));
                Assert.False(edit.IsBusy);
            }
        }

        /// <summary>
        /// Makes the phone playlist "Mix" of the tracks One and Two, and opens it from My Playlists
        /// in its editor.
        /// </summary>
        EditPlaylistViewModel OpenMix(BootedCore aCore)
        {
            aCore.Run("network create kitchen-1 Kitchen Playlist");
            ITagManager tags = aCore.Model.TagManager;
            var tracks = new[] { "One", "Two" }.Select(t => { var d = new MediaDatum(t); d.Add(tags.Audio.Title, t, false); return d; }).ToList();
            aCore.Thread.Execute(() => aCore.Model.PlaylistManager.CreatePlaylist(tracks, "Mix", p => { }, e => { }));
            var home = Load<KazooViewModel>(aCore);
            Execute(aCore, home.CommandSet, aCore.WaitFor(() => home.Tiles.FirstOrDefault(t => t.Tile.SettingsId == "My Playlists"), t => t != null));
            var playlists = Show<MyPlaylistsListViewModel>(aCore);
            Execute(aCore, playlists.CommandSet, Item(aCore, playlists, "Mix"));
            return Show<EditPlaylistViewModel>(aCore);
        }

        static string Tracks(BootedCore aCore, string aExpected)
        {
            return aCore.WaitFor(() => string.Join(" ", aCore.Model.PlaylistManager.WatchablePlaylists.Value.Single().Tracks.OrderBy(t => t.Position)
                .Select(t => t.MediaDatum[aCore.Model.TagManager.Audio.Title].Value)), t => t == aExpected);
        }

        /// <summary>
        /// Loads each request shown since the last call, as the host's presenter does (navigation
        /// ignores a pick while a shown view model is still loading), and gives the last of type T.
        /// </summary>
        T Show<T>(BootedCore aCore) where T : IMvxViewModel
        {
            Shown(aCore, typeof(T));
            MvxViewModelRequest[] requests;
            lock (aCore.Dispatcher.Requests)
            {
                requests = aCore.Dispatcher.Requests.Skip(iPresented).ToArray();
            }
            iPresented += requests.Length;
            return requests.Select(r => Load(aCore, r)).OfType<T>().Last();
        }

        int iPresented;

        static IMediaDatum Item(BootedCore aCore, ISnapshotViewModel<IMediaDatum> aList, string aTitle)
        {
            // The virtual list reads an item in on its first look, and holds it from then on.
            return aCore.WaitFor(() => Enumerable.Range(0, aList.Snapshot?.Count ?? 0).Select(i => aList.Snapshot[i])
                .FirstOrDefault(d => d != null && Text(new MediaMetadataTitleValueConverter(), d) == aTitle), d => d != null);
        }
    }
}
