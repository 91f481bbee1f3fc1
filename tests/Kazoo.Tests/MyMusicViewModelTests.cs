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
    /// Phone playlists filled from My Music over the booted core in mocking mode: a room with a
    /// Playlist source and a mock media server holding two artists' albums.
    /// </summary>
    [Collection("Mvx")]
    public class MyMusicViewModelTests
    {
        const string kScript = @"network create kitchen-1 Kitchen Playlist
network createserver server-1 Mock Server
network server-1 mediaendpoint track Beatles Abbey http://127.0.0.1/come.flac Come Together
network server-1 mediaendpoint track Beatles Abbey http://127.0.0.1/something.flac Something
network server-1 mediaendpoint track Stones Sticky http://127.0.0.1/brown.flac Brown Sugar";

        [Fact]
        public void APhonePlaylistIsMadeFilledThroughAddToEditedAndDeleted()
        {
            using (var core = new BootedCore())
            {
                var album = Abbey(core);
                Execute(core, album.CommandAddto, new List<IMediaDatum> { Item(core, album, "Something") });
                var addTo = Show<AddToViewModel>(core);
                core.Thread.Execute(() => addTo.Name = "Mix");
                Execute(core, addTo.CommandSave);
                telreRen.IPlaylist mix = core.WaitFor(() => core.Model.PlaylistManager.WatchablePlaylists.Value.SingleOrDefault(), p => p != null);

                Execute(core, album.CommandAddto, new List<IMediaDatum> { Item(core, album, "Come Together") });
                addTo = Show<AddToViewModel>(core);
                Execute(core, addTo.CommandSet, mix);
                Assert.Equal("Something Come Together", Tracks(core, "Something Come Together"));

                // My Playlists lists it; picking it opens it for editing.
                var home = Load<KazooViewModel>(core);
                Execute(core, home.CommandSet, core.WaitFor(() => home.Tiles.FirstOrDefault(t => t.Tile.SettingsId == "My Playlists"), t => t != null));
                var playlists = Show<MyPlaylistsListViewModel>(core);
                Execute(core, playlists.CommandSet, Item(core, playlists, "Mix"));
                var edit = Show<EditPlaylistViewModel>(core);
                Execute(core, edit.CommandPlaylistRename, "Road Trip");
                Assert.Equal("Road Trip", core.WaitFor(() => core.Model.PlaylistManager.WatchablePlaylists.Value.Single().MediaDatum[core.Model.TagManager.Playlist.Title].Value, t => t == "Road Trip"));
                core.WaitFor(() => edit.PlaylistSnapshot.Count, n => n > 0);
                Execute(core, edit.CommandReorder, new ReorderMap(null, new List<uint> { 2 }));
                Assert.Equal("Come Together Something", Tracks(core, "Come Together Something"));

                Execute(core, edit.CommandPlaylistDelete);
                Assert.Empty(core.WaitFor(() => core.Model.PlaylistManager.WatchablePlaylists.Value, p => !p.Any()));
            }
        }

        static string Tracks(BootedCore aCore, string aExpected)
        {
            return aCore.WaitFor(() => string.Join(" ", aCore.Model.PlaylistManager.WatchablePlaylists.Value.Single().Tracks.OrderBy(t => t.Position)
                .Select(t => t.MediaDatum[aCore.Model.TagManager.Audio.Title].Value)), t => t == aExpected);
        }

        /// <summary>The Abbey album's tracks, browsed to in My Music from its Albums tab.</summary>
        MyMusicAlbumViewModel Abbey(BootedCore aCore)
        {
            aCore.Run(kScript);
            var albums = AlbumsTab(aCore, Load<KazooViewModel>(aCore));
            Execute(aCore, albums.CommandSet, Item(aCore, albums, "Abbey"));
            return Show<MyMusicAlbumViewModel>(aCore);
        }

        MyMusicListViewModel AlbumsTab(BootedCore aCore, KazooViewModel aHome)
        {
            KazooViewModel.TileItem music = aCore.WaitFor(() => aHome.Tiles.FirstOrDefault(t => (t.Tile as IMyMusicTile)?.Enabled.Value == true), t => t != null);
            Execute(aCore, aHome.CommandSet, music);
            Show<MyMusicTabbedViewModel>(aCore);
            // The first tab, Albums, is selected and shown.
            var albums = Show<MyMusicListViewModel>(aCore);
            Assert.Equal(aCore.Model.TagManager.Audio.Album, albums.Tag);
            return albums;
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
