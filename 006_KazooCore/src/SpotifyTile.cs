/*
 * Presents a Spotify preset as a tile that can be played but not pinned. The title follows a
 * watched name and falls back to the constructor title when the name is blank. Playing and Play
 * are forwarded to the media preset. Play first publishes a SpotifyTileSelectedMessage through the
 * MvvmCross messenger and then starts the preset.
 */
using MvvmCross.Core.ViewModels;

using System;
using CyreTro.Os.App;
using Kazoo.Core.Models;
using Kazoo.Core.Messages;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using meldaTo;


namespace Kazoo.Core
{
    public class SpotifyTile : Tile, IPresetTile, IPinnable
    {
        public SpotifyTile(
            IWatchableThread    aThread,
            string              aTitle,
            IWatchable<string>  aName,
            IMediaPreset        aMediaPreset,
            ILog aLog)
            : base(
                aThread,
                kSettingsId,
                kSettingsId,
                aTitle,
                string.Empty,
                ETileType.ESpotify,
                aLog
                )
        {
            iMediaPreset = aMediaPreset;

            iWatcherName = WatcherExtensions.CreateWatcher(
                aName,
                (name) =>
                {
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        iTitle.Update(aTitle);
                    }
                    else
                    {
                        iTitle.Update(name);
                    }
                }
            );
        }

        public bool Playing
        {
            get
            {
                return iMediaPreset.Playing;
            }
        }

        /// <summary>
        /// Always false, which hides the pin command; CommandPin below throws NotSupportedException
        /// if it is read.
        /// </summary>
        public bool ShowCommandPin
        {
            get { return false; }
        }

        public IMvxCommand CommandPin
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Only the name watcher is owned and released here; the media preset is not disposed by
        /// this tile.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                if (!disposed)
                {
                    disposed = true;
                    iWatcherName.Dispose();
                }
            }
        }

        /// <summary>
        /// The messenger is resolved from the Mvx container on each call. The message carrying this
        /// tile is published before the preset starts playing.
        /// </summary>
        public void Play()
        {
            Mvx.Resolve<IMvxMessenger>().Publish<SpotifyTileSelectedMessage>(new SpotifyTileSelectedMessage(this));
            iMediaPreset.Play();
        }

        public const string kSettingsId = "Spotify";
        private readonly IMediaPreset   iMediaPreset;
        private readonly IDisposable    iWatcherName;

        private bool                    disposed;
    }
}
