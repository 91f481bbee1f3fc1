/*
 * Turns a metadata tag into its localised display label followed by a colon, for the key column of
 * track details. The tag is compared by reference against the tags held by the model's tag manager
 * in the audio, container, playlist and image realms, and the first match in the chain picks the
 * string resource. Unknown tags give an empty string with no colon, so the row shows no key.
 */
using System;
using MvvmCross.Platform.Converters;
using Kazoo.Core;
using System.Globalization;
using Android.Views;
using Android.Widget;
using CyreTro.Os.App;
using uk.co.peldevio.evtafen;
using Android.Util;
using Android.Content.Res;
using MvvmCross.Platform.Droid;
using MvvmCross.Platform;

namespace KazooAndroid
{
    public class TrackInfoKeyValueConverter : MvxValueConverter<ITag, string>
    {
        protected override string Convert(ITag value, Type targetType, object parameter, CultureInfo culture)
        {
            // The model and its tag realms are resolved on every call, so the comparisons use the
            // current tag manager's instances.
            IModel model = Mvx.Resolve<IModel>();
            ITagRealmAudio tagAudio = model.TagManager.Audio;
            ITagRealmContainer tagContainer = model.TagManager.Container;
            ITagRealmPlaylist tagPlaylist = model.TagManager.Playlist;
            // Stays empty unless one of the branches below matches.
            string name = string.Empty;

            // Strings come from the application context's resources, so no view or activity is
            // needed to convert a tag.
            var globals = Mvx.Resolve<IMvxAndroidGlobals>();

            if (value == tagAudio.Title)
            {
                // ITag is an interface, so == is reference equality here: a tag with the same
                // meaning but a different instance does not match.
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kTitle);
            }
            else if (value == tagContainer.Title)
            {
                // Container and playlist titles share the audio title's label, so all three read
                // the same.
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kTitle);
            }
            else if (value == tagPlaylist.Title)
            {
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kTitle);
            }
            else if (value == tagPlaylist.PlaylistTitle)
            {
                // The playlist's own name has a separate label from the entry titles above.
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kPlaylistTitle);
            }
            else if (value == tagAudio.AlbumTitle)
            {
                // Album title and album are distinct tags, each with its own label.
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kAlbumTitle);
            }
            else if (value == tagAudio.Artist)
            {
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kArtist);
            }
            else if (value == tagAudio.AlbumArtistName)
            {
                // Album artist is kept apart from the track artist above.
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kAlbumArtistName);
            }
            else if (value == tagAudio.Album)
            {
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kAlbum);
            }
            else if (value == tagAudio.Genre)
            {
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kGenre);
            }
            else if (value == tagAudio.AlbumGenre)
            {
                // Album genre and album year are album-level counterparts of genre and year, each
                // with its own resource.
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kAlbumGenre);
            }
            else if (value == tagAudio.Year)
            {
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kYear);
            }
            else if (value == tagAudio.Composer)
            {
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kComposer);
            }
            else if (value == tagAudio.Conductor)
            {
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kConductor);
            }
            else if (value == tagAudio.Track)
            {
                // Track and Tracks are separate tags with separate labels.
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kTrack);
            }
            else if (value == tagAudio.Tracks)
            {
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kTracks);
            }
            else if (value == tagAudio.AlbumArtworkFilename)
            {
                // Album artwork filename and codec have their own labels, separate from the
                // Artwork tag further down.
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kAlbumArtworkFilename);
            }
            else if (value == tagAudio.AlbumArtworkCodec)
            {
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kAlbumArtworkCodec);
            }
            else if (value == tagAudio.AlbumDiscs)
            {
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kAlbumDiscs);
            }
            else if (value == tagAudio.AlbumYear)
            {
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kAlbumYear);
            }
            else if (value == tagAudio.Type)
            {
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kType);
            }
            else if (value == tagAudio.Description)
            {
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kPlaylistTitle);
            }
            else if (value == tagAudio.Channels)
            {
                // Channels, bit depth, sample rate, bit rate, duration and codec each map to their
                // own format label.
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kChannels);
            }
            else if (value == tagAudio.Bitdepth)
            {
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kBitdepth);
            }
            else if (value == tagAudio.Samplerate)
            {
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kSamplerate);
            }
            else if (value == tagAudio.Bitrate)
            {
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kBitrate);
            }
            else if (value == tagAudio.Duration)
            {
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kDuration);
            }
            else if (value == tagAudio.Codec)
            {
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kCodec);
            }
            else if (value == tagAudio.Bpm)
            {
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kBpm);
            }
            else if (value == tagAudio.Disc)
            {
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kDisc);
            }
            else if (value == tagAudio.Grouping)
            {
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kGrouping);
            }
            else if (value == tagAudio.Weight)
            {
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kWeight);
            }
            else if (value == tagAudio.Artwork)
            {
                // Artwork, Uri and Lyrics are checked after the format tags; since each test is by
                // reference, the order only matters if two realm properties return the same
                // instance.
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kArtwork);
            }
            else if (value == tagAudio.Uri)
            {
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kUri);
            }
            else if (value == tagAudio.Lyrics)
            {
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kLyrics);
            }
            else if (value == model.TagManager.Audio.Availability)
            {
                // Availability is read through the tag manager directly, but it is the same audio
                // realm as tagAudio.
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kAvailability);
            }
            else if (value == model.TagManager.Image.Type)
            {
                // Image type comes from the image realm, which no other branch checks.
                name = globals.ApplicationContext.Resources.GetString(Resource.String.MediaDetailTag_kImageType);
            }
            else
            {
                // The fallback keeps the name empty so the colon step below is skipped.
                name = string.Empty;
            }

            // Only a found label gets the colon; for example, the artist tag gives the artist
            // label with ":" appended.
            if (name != string.Empty)
            {
                name += ":";
            }

            return name;
        }
    }
}
