/*
 * Shows the details of one media item passed in by navigation. On initialisation the datum is
 * decoded from the parameters' JSON and turned into an ordered list of tag/value pairs for
 * display, and for the endpoint id "tunein" a watcher on that media endpoint is created. If there
 * is no datum, TrackDetails stays null. Dispose releases the endpoint watcher and drops the list.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

using Kazoo.Core.Common;
using Kazoo.Core.Models;
using Kazoo.Core.ValueConverters;
using Kazoo.Core.ViewModels.Types;

using MvvmCross.Platform;

using CyreTro.Os.App;
using CyreTro.TuneIn.MediaEndpoint;

namespace Kazoo.Core
{
    public class InformationViewModel : NavigableViewModel<MediaEndpointNavigationParameters>, IDisposable
    {
        private readonly IModel iModel;
        private ITuneInEndpoint
            iTuneInMediaEndpoint;
        private IDisposable
            iEndpointWatcher;
        private IMediaDatum iDatum;
        /// <summary>
        /// Display-ordered tag/value pairs; only tags with a non-empty value are added.
        /// </summary>
        private List<KeyValuePair<ITag, string>> iTrackDetails;

        public InformationViewModel(IModel aModel)
            : base(aModel)
        {
            iModel = aModel;
        }

        public override bool IsRoot => false;
        private bool disposed = false;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Guarded by the disposed flag; the finalizer path does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!disposed)
                {
                    disposed = true;
                    iEndpointWatcher?.Dispose();
                    iEndpointWatcher = null;
                    iTrackDetails = null;
                }
            }
        }

        protected override void OnInitialised()
        {
            base.OnInitialised();
            // Null or empty JSON leaves iDatum null, so InitTrackDetails returns early and
            // TrackDetails stays null rather than an empty list.
            if (!string.IsNullOrEmpty(Parameters.DatumJson))
            {
                iDatum = iModel.TagManager.DeserializeDatum(Parameters.DatumJson);
            }
            // Must follow deserialization, because it reads iDatum.
            InitTrackDetails();
            if (!string.IsNullOrEmpty(Parameters.MediaEndpointId))
            {
                // Only the "tunein" id gets a watcher; any other id is ignored.
                if (Parameters.MediaEndpointId == "tunein")
                {
                    iEndpointWatcher = iModel.MediaEndpointManager
                        .MediaEndpoint(Parameters.MediaEndpointId)
                        .CreateWatcher(UpdateMediaEndpoint);
                }
            }
        }

        public IMediaDatum Metadata => iDatum;
        public IList<KeyValuePair<ITag, string>> TrackDetails => iTrackDetails;
        private void InitTrackDetails()
        {
            if (iDatum == null)
            {
                return;
            }
            ITagManager tags = iModel.TagManager;
            ITagRealmAudio realmAudio = tags.Audio;
            ITagRealmContainer realmContainer = tags.Container;
            ITagRealmPlaylist realmPlaylist = tags.Playlist;
            // The order of the AddInfo calls below is the order shown to the user.
            iTrackDetails = new List<KeyValuePair<ITag, string>>();
            AddInfo(GetInfo(realmAudio.Title));
            AddInfo(GetInfo(realmContainer.Title));
            AddInfo(GetInfo(realmPlaylist.Title));
            AddInfo(GetInfo(realmPlaylist.PlaylistTitle));
            AddInfo(GetInfo(realmAudio.AlbumTitle));
            AddInfo(GetInfo(realmAudio.Artist));
            AddInfo(GetInfo(realmAudio.AlbumArtistName));
            AddInfo(GetInfo(realmAudio.Album));
            AddInfo(GetInfo(realmAudio.Genre));
            AddInfo(GetInfo(realmAudio.AlbumGenre));
            AddInfo(GetInfo(realmAudio.Year));
            AddInfo(GetInfo(realmAudio.Composer));
            AddInfo(GetInfo(realmAudio.Conductor));
            AddInfo(GetInfo(realmAudio.Track));
            AddInfo(GetInfo(realmAudio.Tracks));
            AddInfo(GetInfo(realmAudio.AlbumArtworkFilename));
            AddInfo(GetInfo(realmAudio.AlbumArtworkCodec));
            AddInfo(GetInfo(realmAudio.AlbumDiscs));
            AddInfo(GetInfo(realmAudio.AlbumYear));
            AddInfo(GetInfo(realmAudio.Type));
            AddInfo(GetInfo(realmAudio.Description));
            AddInfo(GetInfo(realmAudio.Channels));
            AddInfo(GetInfo(realmAudio.Bitdepth));
            AddInfo(GetInfo(realmAudio.Samplerate));
            AddInfo(GetInfo(realmAudio.Bitrate));
            // Duration is parsed as whole seconds before conversion; a value like "abc" fails the
            // parse, returns an empty string and is then dropped by AddInfo.
            AddInfo(GetInfo(realmAudio.Duration, v =>
            {
                TimeInMinutesAndSecondsValueConverter converter = new TimeInMinutesAndSecondsValueConverter();
                if (!uint.TryParse(v, out uint secs))
                {
                    return string.Empty;
                }
                return converter.Convert(secs, typeof(uint), null, null) as string;
            }));
            AddInfo(GetInfo(realmAudio.Codec));
            AddInfo(GetInfo(realmAudio.Bpm));
            AddInfo(GetInfo(realmAudio.Disc));
            AddInfo(GetInfo(realmAudio.Grouping));
            AddInfo(GetInfo(realmAudio.Weight));
            AddInfo(GetInfo(realmAudio.Artwork));
            AddInfo(GetInfo(realmAudio.Uri));
            AddInfo(GetInfo(realmAudio.Lyrics));
            AddInfo(GetInfo(tags.Audio.Availability));

            // Raised once, after the whole list is built.
            RaisePropertyChanged(() => TrackDetails);
        }

        private void AddInfo(KeyValuePair<ITag, string> aValue)
        {
            // Both null and empty values are skipped.
            if (!string.IsNullOrEmpty(aValue.Value))
            {
                iTrackDetails.Add(aValue);
            }
        }
        private KeyValuePair<ITag, string> GetInfo(ITag aTag)
        {
            return GetInfo(aTag, v => v);
        }

        private KeyValuePair<ITag, string> GetInfo(ITag aTag, Func<string, string> aFormat)
        {
            // A missing tag yields a null value without calling the formatter, which AddInfo then
            // discards.
            return new KeyValuePair<ITag, string>(aTag, iDatum[aTag] != null ? aFormat(iDatum[aTag].Value) : null);
        }

        private void UpdateMediaEndpoint(INeverNull<IProxyMediaEndpoint> aMediaEndpoint)
        {
            // The as-cast leaves the field null when the endpoint is not a TuneIn endpoint.
            iTuneInMediaEndpoint = aMediaEndpoint.Value as ITuneInEndpoint;

            CollectSchedule();
        }
        private void CollectSchedule()
        {
        }
    }

}
