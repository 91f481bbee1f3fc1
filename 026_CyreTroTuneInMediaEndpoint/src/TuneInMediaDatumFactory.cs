/*
 * Turns TuneIn browse, search, schedule and topic records into media datums for the browse tree,
 * built through the injected browse-tree support and labelled with tags from the tag manager. Each
 * factory method gathers an attribute dictionary (id, key, link, hint) that lets a node be fetched
 * again, creates the node, then adds title, artwork, track and URI tags. Station, show and topic
 * results also get a rewritten stream link and, when one exists, pin tags built from it.
 * AddToRadio and AddToProgram fill tags on datums already built, adding most of them only when the
 * tag is still absent. The private helpers rewrite stream links and parse published dates from
 * subtext.
 */
using CyreTro.Os.App;
using CyreTro.Os.App.Pins;
using CyreTro.TuneIn.MediaEndpoint.Utils;
using CyreTro.MediaEndpoint.Support;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CyreTro.TuneIn.MediaEndpoint
{
    /// <summary>
    /// Holds no state besides the two injected services and a culture captured when the object is
    /// built, so one instance can serve many calls.
    /// </summary>
    public class TuneInMediaDatumFactory
    {
        public const string kId = "id";         // Station or program Id to reload back via Tunein API.
        public const string kKey = "key";       // Key to reload Tunein results using find argument.
        public const string kLink = "link";     // Tunein link to reload results.
        public const string kHint = "hint";    // OPML element of the link.
        public const string kKeyHint = "key";  // Tunein tag to reload via the tuneIn API find argument.
        public const string kLinkHint = "link-only"; // Tunein tag to reparant the node.
        /// <summary>
        /// Sent as the formats query value on TuneIn Tune.ashx links that lack one; see
        /// CreateStreamableLink.
        /// </summary>
        public const string kSupportedFormats = "mp3,aac,ogg,hls";
        /// <summary>
        /// Used both as the pin mode tag value and as the mode argument to PinHelpers.BuildPinUri,
        /// so pins from this factory share one mode.
        /// </summary>
        private const string kPinMode = "tunein";

        private const string kFormatStr = "formats";
        /// <summary>
        /// Any link containing this substring is rewritten to carry a formats query; other links
        /// pass through unchanged.
        /// </summary>
        private const string kTuneInStreamLink = "opml.radiotime.com/Tune.ashx";
        private readonly ITagManager tagManager;
        private readonly IBrowseTreeSupport browseTreeSupport;

        public TuneInMediaDatumFactory(ITagManager tagManager, IBrowseTreeSupport browseTreeSupport)
        {
            this.tagManager = tagManager;
            this.browseTreeSupport = browseTreeSupport;

            // The culture is fixed at construction, so month and weekday names in TryAddPublished
            // parse by the culture current at that moment, not at parse time.
            CultureInfo = CultureInfo.CurrentCulture;
        }

        public IBrowseTreeSupport Support
        {
            get { return browseTreeSupport; }
        }

        /// <summary>
        /// Builds a browsable container from an outline body; the key, link, hint and id attributes
        /// it stores are what a later reload of this node reads back.
        /// </summary>
        public IMediaDatum CreateContainer(IMediaDatum parentDatum, IBody body)
        {
            // A placeholder body becomes a container that carries only its title and no reload
            // attributes.
            if (body.Text.Contains("No stations or shows available"))
                return CreateNullContainer(parentDatum, body);

            Dictionary<string, string> attributes = new Dictionary<string, string>();

            bool hasId = !string.IsNullOrEmpty(body.Id);
            bool hasLink = !string.IsNullOrEmpty(body.Link);
            bool hasKey = !string.IsNullOrEmpty(body.Key);
            bool hasText = !string.IsNullOrEmpty(body.Text);

            // The key falls back to the display text, so a body without a key can still be
            // reloaded by searching its text.
            if (hasKey)
                attributes.Add(kKey, body.Key);
            else if (hasText)
                attributes.Add(kKey, body.Text);

            // The hint records where the link came from: "link-only" when the body has its own
            // link, and "key" when the link is borrowed from the parent below.
            if (hasLink)
            {
                attributes.Add(kLink, body.Link.Encode());
                attributes.Add(kHint, kLinkHint);
            }
            else if (parentDatum != null)
            {
                // Reads the parent's stored browse hints; only a parent with a non-empty link
                // gives one to this node.
                DatumBrowseHints reparentHints = new DatumBrowseHints(parentDatum);
                if (reparentHints.HasLink && !string.IsNullOrEmpty(reparentHints.Link))
                {
                    attributes.Add(kLink, reparentHints.Link.Encode());
                    attributes.Add(kHint, kKeyHint);
                }
            }

            if (hasId)
                attributes.Add(kId, body.Id);

            // The same text goes into both the container and audio title tags so either view can
            // show a name.
            MediaDatum datum = browseTreeSupport.CreateContainer(null, "body", body.Text, attributes, tagManager.Container.Title);
            datum.Add(tagManager.Container.Title, body.Text);
            datum.Add(tagManager.Audio.Title, body.Text);    

            // With no id, link, key or text there is nothing to reload by, so the bare titled
            // container is returned.
            if (!hasId && !hasLink && !hasKey && !hasText)
                return datum;

            // Artwork is added only to station bodies that have an id and an image; other
            // containers stay without artwork.
            if (hasId && body.IsStation() && body.Image != null)
            {
                datum.Add(tagManager.Container.Artwork, body.Image);
                datum.Add(tagManager.Audio.Artwork, body.Image);
            }

            return datum;
        }

        /// <summary>
        /// Child records only contribute id and link attributes; unlike the body overload there is
        /// no key, hint or parent link fallback.
        /// </summary>
        public IMediaDatum CreateContainer(IMediaDatum parentDatum, IChild child)
        {
            Dictionary<string, string> attributes = new Dictionary<string, string>();

            bool hasId = !string.IsNullOrEmpty(child.Id);
            bool hasLink = !string.IsNullOrEmpty(child.Link);
            if (hasId)
                attributes.Add(kId, child.Id);

            if (hasLink)
                attributes.Add(kLink, child.Link.Encode());

            MediaDatum datum = browseTreeSupport.CreateContainer(null, "child", child.Text, attributes, tagManager.Container.Title);
            datum.Add(tagManager.Container.Title, child.Text);
            datum.Add(tagManager.Audio.Title, child.Text);

            // Here artwork needs a non-empty string, while the body overload only checks for null.
            if (!string.IsNullOrEmpty(child.Image))
            {
                datum.Add(tagManager.Container.Artwork, child.Image);
                datum.Add(tagManager.Audio.Artwork, child.Image);
            }

            return datum;
        }

        /// <summary>
        /// Routes a search hit: suggestion headers and plain categories become containers, while
        /// stations and shows with an id become playable radio objects.
        /// </summary>
        public IMediaDatum CreateSearchResult(IMediaDatum parentDatum, IBody body)
        {
            // A "Did you mean?" entry is a heading over suggestions, so it is built as a normal
            // container with key fallback and parent link hint.
            if (body.Text == "Did you mean?")
                return CreateContainer(parentDatum, body);

            Dictionary<string, string> attributes = new Dictionary<string, string>();

            bool hasId = !string.IsNullOrEmpty(body.Id);
            bool hasKey = !string.IsNullOrEmpty(body.Key);
            bool hasLink = !string.IsNullOrEmpty(body.Link);

            // A result with no id, key or link cannot be reloaded, so it becomes a title-only
            // container.
            if (!hasId && !hasKey && !hasLink)
                return CreateNullContainer(parentDatum, body);

            if (hasId)
            {
                // Stations and shows leave here for CreateRadioObject; only other id-bearing
                // results keep the id as a container attribute.
                if (body.IsStation() || body.IsShow())
                    return CreateRadioObject(parentDatum, body);

                attributes.Add(kId, body.Id);
            }
            if (hasKey)
                attributes.Add(kKey, body.Key);
            if (hasLink)
                attributes.Add(kLink, body.Link.Encode());

            MediaDatum datum = browseTreeSupport.CreateContainer(null, "child", body.Text, attributes, tagManager.Container.Title);
            datum.Add(tagManager.Container.Title, body.Text);
            datum.Add(tagManager.Audio.Title, body.Text);

            return datum;
        }

        /// <summary>
        /// Builds a playable station, show or episode node from a body, adding track, stream URI,
        /// preset flag, artwork and, for stations and shows only, pin tags.
        /// </summary>
        public IMediaDatum CreateRadioObject(IMediaDatum parentDatum, IBody body)
        {
            MediaDatum datum = null;
            string encodedPath = null;
            Dictionary<string, string> attributes = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(body.Id))
                attributes.Add(kId, body.Id);
            attributes.Add(kLink, body.Link.Encode());

            // The body's kind picks the browse-tree constructor; anything that is neither a
            // station nor a show is built as an episode.
            if (body.IsStation())
                datum = browseTreeSupport.CreateRadioStation(parentDatum, body.Text, attributes);
            else if (body.IsShow())
                datum = browseTreeSupport.CreateRadioShow(parentDatum, body.Text, attributes);
            else
                datum = browseTreeSupport.CreateEpisode(parentDatum, body.Text, attributes);

            datum.Add(tagManager.Container.Title, body.Text);
            datum.Add(tagManager.Audio.Title, body.Text);

            if (!string.IsNullOrEmpty(body.Id))
                datum.Add(tagManager.Browse.Id, body.Id);
            // CurrentTrack wins over Playing; if both are empty no track tag is added.
            if (!string.IsNullOrEmpty(body.CurrentTrack))
                datum.Add(tagManager.Audio.Track, body.CurrentTrack);
            else if(!string.IsNullOrEmpty(body.Playing))
                datum.Add(tagManager.Audio.Track, body.Playing);

            if (!string.IsNullOrEmpty(body.Link))
            {
                // The stream URI tag gets the rewritten link, and its encoded form becomes the
                // path inside the pin URI.
                string streamableLink = CreateStreamableLink(body.Link);
                datum.Add(tagManager.Audio.Uri, streamableLink);
                encodedPath = PinHelpers.EncodeUrl(streamableLink);
            }

            // The preset flag is stored as the text form of the bool, so readers of this tag
            // compare against that string.
            datum.Add(tagManager.Audio.Favourited, body.isPreset.ToString());
            datum.Add(tagManager.System.Realm, "Radio Info");

            if (body.Image != null)
            {
                datum.Add(tagManager.Container.Artwork, body.Image);
                datum.Add(tagManager.Audio.Artwork, body.Image);
            }

            // Radio is only a starting value; pinUri stays null unless a stream path exists and
            // the body is a station or show, so episodes here get no pin tags.
            EPinType pinType = EPinType.Radio;
            string pinUri = null;

            // Pins need the encoded stream path, so a body without a link is never pinned.
            if (encodedPath != null)
            {
                if (body.IsStation())
                {
                    pinType = EPinType.Radio;
                    pinUri = PinHelpers.BuildPinUri(kPinMode, pinType, new Dictionary<string, string>()
                {
                    { "path", encodedPath },
                });
                }
                else if (body.IsShow())
                {
                    pinType = EPinType.Show;
                    pinUri = PinHelpers.BuildPinUri(kPinMode, pinType, new Dictionary<string, string>()
                {
                    { "path", encodedPath },
                });
                }
            }

            // Mark station with PIN data.
            if (pinUri != null)
            {
                datum.Add(tagManager.Pins.Mode, kPinMode);
                datum.Add(tagManager.Pins.Type, pinType.ToTypeString());
                datum.Add(tagManager.Pins.Uri, pinUri);
            }

            return datum;
        }

        /// <summary>
        /// Same construction as the body overload for child records, except that link, artwork and
        /// every pin step are guarded, and episodes are pinned too.
        /// </summary>
        public IMediaDatum CreateRadioObject(IMediaDatum parentDatum, IChild child)
        {
            MediaDatum datum = null;          
            string encodedPath = null;
            Dictionary<string, string> attributes = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(child.Id))
                attributes.Add(kId, child.Id);
            // The link attribute is skipped when empty, so a child with no link makes a node
            // without a stored link.
            if(!string.IsNullOrEmpty(child.Link))
                attributes.Add(kLink, child.Link.Encode());

            if (child.IsStation())
                datum = browseTreeSupport.CreateRadioStation(parentDatum, child.Text, attributes);
            else if (child.IsShow())
                datum = browseTreeSupport.CreateRadioShow(parentDatum, child.Text, attributes);
            else
                datum = browseTreeSupport.CreateEpisode(parentDatum, child.Text, attributes);

            datum.Add(tagManager.Container.Title, child.Text);
            datum.Add(tagManager.Audio.Title, child.Text);

            if (!string.IsNullOrEmpty(child.Id))
                datum.Add(tagManager.Browse.Id, child.Id);
            if (!string.IsNullOrEmpty(child.Image))
            {
                datum.Add(tagManager.Container.Artwork, child.Image);
                datum.Add(tagManager.Audio.Artwork, child.Image);
            }
            if (!string.IsNullOrEmpty(child.CurrentTrack))
                datum.Add(tagManager.Audio.Track, child.CurrentTrack);
            else if (!string.IsNullOrEmpty(child.Playing))
                datum.Add(tagManager.Audio.Track, child.Playing);

            if (!string.IsNullOrEmpty(child.Link))
            {
                string streamableLink = CreateStreamableLink(child.Link);
                datum.Add(tagManager.Audio.Uri, streamableLink);
                encodedPath = PinHelpers.EncodeUrl(streamableLink);
            }

            datum.Add(tagManager.Audio.Favourited, child.isPreset.ToString());
            datum.Add(tagManager.System.Realm, "Radio Info");

            EPinType pinType = EPinType.Radio;
            string pinUri =  null;
          
            if (encodedPath != null)
            {
                if (child.IsStation())
                {
                    pinType = EPinType.Radio;
                    pinUri = PinHelpers.BuildPinUri(kPinMode, pinType, new Dictionary<string, string>()
                {
                    { "path", encodedPath },
                });
                }
                else if (child.IsShow())
                {
                    pinType = EPinType.Show;
                    pinUri = PinHelpers.BuildPinUri(kPinMode, pinType, new Dictionary<string, string>()
                {
                    { "path", encodedPath },
                });
                }
                else
                {
                    // An episode child with a link gets a Radio pin, so it can still be pinned as
                    // a playable stream.
                    pinType = EPinType.Radio;
                    pinUri = PinHelpers.BuildPinUri(kPinMode, pinType, new Dictionary<string, string>()
                {
                    { "path", encodedPath },
                });
                }
            }

            // Mark station with PIN data.
            if (pinUri != null)
            {
                datum.Add(tagManager.Pins.Mode, kPinMode);
                datum.Add(tagManager.Pins.Type, pinType.ToTypeString());
                datum.Add(tagManager.Pins.Uri, pinUri);
            }

            return datum;
        }

        /// <summary>
        /// Makes one schedule entry as a track named by the schedule id, tagged with duration,
        /// title, optional artwork and a 12-hour UTC start time.
        /// </summary>
        public IMediaDatum CreateSchedule(IMediaDatum parentDatum, ISchedule schedule)
        {
            // The schedule id's text form is used as the track's name.
            MediaDatum datum = browseTreeSupport.CreateTrack(parentDatum, schedule.Id.ToString(), null);
            var startUtcTouse = schedule.StartUTC;

            datum.Add(tagManager.Audio.Duration, schedule.Duration.ToString());
            // Converts the 24-hour start hour to 12-hour form: 13:05 gives hours 1 and "PM", shown
            // as "01:05PM UTC"; 12:30 gives 12 and "PM", shown as "12:30PM UTC".
            var hours = startUtcTouse.TimeOfDay.Hours >= 12 ? startUtcTouse.TimeOfDay.Hours - 12 == 0 ? 12 : startUtcTouse.TimeOfDay.Hours - 12 : startUtcTouse.TimeOfDay.Hours;
            var ampm = startUtcTouse.TimeOfDay.Hours < 12 ? "AM" : "PM";
            datum.Add(tagManager.Audio.Track, string.Format("{0}:{1}{2} UTC", hours.ToString("00"), startUtcTouse.TimeOfDay.Minutes.ToString("00"), ampm));
            datum.Add(tagManager.Audio.Title, schedule.Title);

            if (!string.IsNullOrEmpty(schedule.Image))
                datum.Add(tagManager.Audio.Artwork, schedule.Image);

            return datum;
        }

        /// <summary>
        /// Builds a podcast or episode node from a topic, taking album and artist style tags from
        /// the parent and a published date or track line from the subtext.
        /// </summary>
        public IMediaDatum CreateTopic(IMediaDatum parentDatum, ITopic topic)
        {
            bool hasPin = false;
            string encodedPath = null;
            // The node name is the id when present, otherwise the title.
            string encodedKey = topic.Id == null ? topic.Title : topic.Id.ToString();
            var attributes = new Dictionary<string, string>();
            // The placeholder topic gets no id attribute and is never pinned; every other topic
            // keeps its id, even a null one.
            if (topic.Title != "No podcasts available")
            {
                attributes.Add(kId, topic.Id);
                hasPin = true;
            }
            if (!string.IsNullOrEmpty(topic.Link))
                attributes.Add(kLink, topic.Link.Encode());

            MediaDatum datum = browseTreeSupport.CreateEpisode(parentDatum, encodedKey, attributes);

            datum.Add(tagManager.Audio.Title, topic.Title);
            if (topic.Duration > 0)
                datum.Add(tagManager.Audio.Duration, topic.Duration.ToString());
            if (!string.IsNullOrEmpty(topic.Link))
            {
                string streamableLink = CreateStreamableLink(topic.Link);
                datum.Add(tagManager.Audio.Uri, streamableLink);
                encodedPath = PinHelpers.EncodeUrl(streamableLink);
            }

            // Episodes tag the parent title as podcast and the parent host as host; other topics
            // use album title and artist, so the same parent info lands under the tags that fit
            // the item kind.
            if (parentDatum != null)
            {
                bool isEpisode = topic.Id.IsEpisode();
                ITag albumTag = isEpisode ? tagManager.Audio.Podcast : tagManager.Audio.AlbumTitle;
                ITag artistTag = isEpisode ? tagManager.Radio.Host : tagManager.Audio.Artist;

                // Reads the parent's audio title, so the parent is expected to carry that tag.
                datum.Add(albumTag, parentDatum[tagManager.Audio.Title].Value); // album title = podcast title = show title

                IMediaValue podcastSlogan = isEpisode ? parentDatum[tagManager.Radio.Host] : parentDatum[tagManager.Audio.Artist]; // artists
                if (podcastSlogan != null)
                    datum.Add(artistTag, podcastSlogan.Value);
            }

            if (!string.IsNullOrEmpty(topic.Image))
                datum.Add(tagManager.Audio.Artwork, topic.Image);

            // Subtext holding the literal "NULL" is treated as empty; otherwise a parsable date
            // becomes the published tag and any other text becomes the track line.
            if (!string.IsNullOrEmpty(topic.SubText) && topic.SubText != "NULL")
            {
                if (!TryAddPublished(datum, topic.SubText))
                    datum.Add(tagManager.Audio.Track, topic.SubText);
            }

            // Mark as internet radio via PIN data.
            if (hasPin && encodedPath != null)
            {
                // Topics are always pinned as Radio, whatever their kind, when they have both an
                // id and a stream link.
                EPinType pinType = EPinType.Radio;
                var attrs = new Dictionary<string, string>();
                attrs.Add("path", encodedPath);
                string pinUri = PinHelpers.BuildPinUri(kPinMode, pinType, attrs);
                datum.Add(tagManager.Pins.Mode, kPinMode);
                datum.Add(tagManager.Pins.Type, pinType.ToTypeString());
                datum.Add(tagManager.Pins.Uri, pinUri);
            }

            return datum;
        }

        /// <summary>
        /// Adds details from a radio record to an existing station datum; most tags are added only
        /// if still absent, so values set when the node was built are kept.
        /// </summary>
        public void AddToRadio(IMediaDatum radioDatum, IRadio radio)
        {
            MediaDatum datum = (MediaDatum)radioDatum;

            datum.Add(tagManager.Audio.Favourited, radio.isPreset.ToString());

            // A missing description becomes the radio text, or an empty string when that is null,
            // so the tag is present after this call.
            if (radioDatum[tagManager.Audio.Description] == null)
            {
                string slogan = radio.Text ?? string.Empty;
                datum.Add(tagManager.Audio.Description, slogan);
            }
            if (!string.IsNullOrEmpty(radio.TuneInURL) && radioDatum[tagManager.Audio.Uri] == null)
                datum.Add(tagManager.Audio.Uri, radio.TuneInURL);

            // With both track and artist, a "Now Playing: track (artist)" line is used; otherwise
            // the slogan is written to the artist tag instead.
            if (!string.IsNullOrEmpty(radio.CurrentTrack) && !string.IsNullOrEmpty(radio.CurrentTrackArtist))
            {
                if (radioDatum[tagManager.Audio.Track] == null)
                    datum.Add(tagManager.Audio.Track, string.Format("Now Playing: {0} ({1})", radio.CurrentTrack, radio.CurrentTrackArtist));
            }
            else
            {
                if (radioDatum[tagManager.Audio.Artist] == null)
                    datum.Add(tagManager.Audio.Artist, string.IsNullOrEmpty(radio.Slogan) ? string.Empty : radio.Slogan);
            }

            // Location, then two spaces, then frequency and band run together: Location "City",
            // Frequency "101.1", Band "FM" gives "City  101.1FM".
            if (radioDatum[tagManager.Audio.Channels] == null)
                datum.Add(tagManager.Audio.Channels, string.Format("{0}  {1}{2}", radio.Location, radio.Frequency, radio.Band));
            datum.Add(tagManager.System.Realm, "Radio Info");
        }

        /// <summary>
        /// Adds show details from a program record to an existing show datum; hosts, description
        /// and duration are added only when the tag is still empty, while the preset flag and realm
        /// are always written.
        /// </summary>
        public void AddToProgram(IMediaDatum programDatum, IProgram program)
        {
            MediaDatum datum = (MediaDatum)programDatum;

            datum.Add(tagManager.Audio.Favourited, program.isPreset.ToString());

            // Hosts are added only when non-empty and no host tag exists yet.
            if (!string.IsNullOrEmpty(program.Hosts) && datum[tagManager.Radio.Host] == null)
                datum.Add(tagManager.Radio.Host, program.Hosts, true);
            if (!string.IsNullOrEmpty(program.Description) && datum[tagManager.Audio.Description] == null)
                datum.Add(tagManager.Audio.Description, program.Description);
            // Duration is copied only when the datum has none, without checking the program's
            // value for empty.
            if (datum[tagManager.Audio.Duration] == null)
                datum.Add(tagManager.Audio.Duration, program.Duration);
            datum.Add(tagManager.System.Realm, "Show Info");
        }

        /// <summary>
        /// Makes a container with only a title tag and no reload attributes, used for placeholder
        /// and unreloadable entries.
        /// </summary>
        private IMediaDatum CreateNullContainer(IMediaDatum parentDaum, IBody body)
        {
            MediaDatum datum = browseTreeSupport.CreateContainer(null, "body", body.Text);
            datum.Add(tagManager.Audio.Title, body.Text);
            return datum;
        }

        /// <summary>
        /// Returns a link that a player can open: non-TuneIn links come back unchanged, and TuneIn
        /// Tune.ashx links get a formats query when they lack one.
        /// </summary>
        private string CreateStreamableLink(string link)
        {
            if (!link.Contains(kTuneInStreamLink))
                return link;

            // Only links that passed the substring check are parsed here, so other link shapes
            // never reach the Uri constructor.
            Uri uri = new Uri(link);

            // The leading "?" is trimmed before parsing so the first key is read without it.
            var query = Lri.ParseQuery(uri.Query.Trim(new char[]{ '?' }));
            if(!query.ContainsKey(kFormatStr))
                query.Add(kFormatStr, kSupportedFormats);

            // The query is rebuilt by joining key=value pairs with "&", so a link whose query is
            // only id=s123 comes back with id=s123 and formats=mp3,aac,ogg,hls.
            var escapedQueryString = string.Join("&", query.Select(kvp => kvp.Key + "=" + kvp.Value).ToArray());
            var uriBuilder = new UriBuilder(link);
            uriBuilder.Query = escapedQueryString;

            return uriBuilder.Uri.ToString();
        }

        /// <summary>
        /// Set once in the constructor and read by TryAddPublished for month and weekday names.
        /// </summary>
        private CultureInfo CultureInfo { get; }

        /// <summary>
        /// Tries to read a published date from topic subtext and adds it as a round-trip ("o")
        /// string; returns false when no form matches, so the caller can use the text as a track
        /// line instead.
        /// </summary>
        private bool TryAddPublished(MediaDatum datum, string timestamp)
        {
            DateTime date;
            string trimmedDate = timestamp.Trim();

            DateTimeStyles dateTimeStyles = DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeUniversal;
            // Formats are tried in order and the first match wins; the weekday form has no year,
            // so .NET fills in the year from the current date.
            string[] formats = new[] { "dddd MMM d", "dd MMM yyyy", "d MMM yyyy" };
            foreach (var format in formats)
            {
                if (DateTime.TryParseExact(trimmedDate, format, CultureInfo.DateTimeFormat, dateTimeStyles, out date))
                {
                    datum.Add(tagManager.Audio.Published, date.ToString("o"));
                    return true;
                }
            }

            // Relative words are compared case-insensitively and resolve against the local current
            // date, after every fixed format has failed.
            if (trimmedDate.ToLower().Equals("today"))
            {
                datum.Add(tagManager.Audio.Published, DateTime.Today.ToString("o"));
                return true;
            }
            else if (trimmedDate.ToLower().Equals("yesterday"))
            {
                DateTime yesterday = DateTime.Today.AddDays(-1);
                datum.Add(tagManager.Audio.Published, yesterday.ToString("o"));
                return true;
            }
            return false;
        }
    }
}
