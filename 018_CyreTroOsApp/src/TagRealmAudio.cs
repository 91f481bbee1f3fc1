/*
 * Declares the audio tag set as static tags with ids from 100 to 230, each made by one Tag factory
 * (text, numeric, articled, searchable or key), and exposes each through a read-only property. The
 * constructor passes the global realm to the base class and hands each of the 61 static tags, with
 * the initialiser, to the base Add. Because the fields are static, every TagRealmAudio instance
 * shares the same tag objects, and static initialisers have run before this constructor reads
 * them.
 */
using System;

namespace CyreTro.Os.App
{
    internal class TagRealmAudio : TagRealmBase, ITagRealmAudio
    {
        /// <summary>
        /// Every field must be registered here; a field that only has a property can be
        /// read but is never added to the manager's id lookup.
        /// </summary>
        public TagRealmAudio(ITagManagerInitialiser aInitialiser, ITagRealmGlobal aGlobal)
            : base(aGlobal)
        {
            // The registration order follows no id order; favouritedAt (131) is added next to
            // favourited (126), and albumId (199) before album (200). Ids are fixed in the field
            // declarations, so reordering these calls changes only the order of registration.
            Add(type, aInitialiser);
            Add(description, aInitialiser);
            Add(channels, aInitialiser);
            Add(bitdepth, aInitialiser);
            Add(sampleRate, aInitialiser);
            Add(bitrate, aInitialiser);
            Add(duration, aInitialiser);
            Add(codec, aInitialiser);
            // artist is an articled tag, while composer and conductor beside it are searchable
            // ones; the factory used at each field decides the kind.
            Add(artist, aInitialiser);
            Add(bpm, aInitialiser);
            Add(composer, aInitialiser);
            Add(conductor, aInitialiser);
            Add(disc, aInitialiser);
            Add(genre, aInitialiser);
            Add(grouping, aInitialiser);
            Add(lyrics, aInitialiser);
            Add(title, aInitialiser);
            Add(track, aInitialiser);
            Add(tracks, aInitialiser);
            Add(year, aInitialiser);
            Add(artwork, aInitialiser);
            Add(uri, aInitialiser);
            Add(weight, aInitialiser);
            Add(availability, aInitialiser);
            Add(favourited, aInitialiser);
            Add(favouritedAt, aInitialiser);
            // recordLabelId, recordLabelName and isrc hold ids 127 to 129 but are added after the
            // favourite tags.
            Add(recordLabelId, aInitialiser);
            Add(recordLabelName, aInitialiser);
            Add(isrc, aInitialiser);
            Add(purchasedAt, aInitialiser);
            // The album-level tags take ids 199 to 207, and most of their names use a dotted
            // album. prefix.
            Add(albumId, aInitialiser);
            Add(album, aInitialiser);
            Add(albumTitle, aInitialiser);
            Add(albumArtist, aInitialiser);
            Add(albumArtworkFilename, aInitialiser);
            Add(albumArtworkCodec, aInitialiser);
            Add(albumDiscs, aInitialiser);
            Add(albumYear, aInitialiser);
            Add(albumGenre, aInitialiser);
            // From playlist onward the ids run from 208 to 230, with 217 unused, and each of these
            // tags is a text tag.
            Add(playlist, aInitialiser);
            Add(podcast, aInitialiser);
            Add(book, aInitialiser);
            Add(episode, aInitialiser);
            Add(episodes, aInitialiser);
            Add(provider, aInitialiser);
            // discs (214) is a text tag, whereas disc (112) and albumDiscs (205) are numeric.
            Add(discs, aInitialiser);
            Add(work, aInitialiser);
            Add(movement, aInitialiser);
            Add(author, aInitialiser);
            Add(narrator, aInitialiser);
            Add(performer, aInitialiser);
            Add(publisher, aInitialiser);
            Add(published, aInitialiser);
            Add(website, aInitialiser);
            Add(location, aInitialiser);
            Add(details, aInitialiser);
            Add(rating, aInitialiser);
            Add(extensions, aInitialiser);
            Add(mimeType, aInitialiser);
            Add(mix, aInitialiser);
            // language, at 230, is the highest id in this realm.
            Add(language, aInitialiser);
        }

        // ITagRealmAudio

        public ITag Type
        {
            get
            {
                return type;
            }
        }

        public ITag Description
        {
            get
            {
                return description;
            }
        }

        public ITag Channels
        {
            get
            {
                return channels;
            }
        }

        public ITag Bitdepth
        {
            get
            {
                return bitdepth;
            }
        }

        /// <summary>
        /// The property is spelled Samplerate and returns the field sampleRate, whose tag name is
        /// samplerate.
        /// </summary>
        public ITag Samplerate
        {
            get
            {
                return sampleRate;
            }
        }

        public ITag Bitrate
        {
            get
            {
                return bitrate;
            }
        }

        public ITag Duration
        {
            get
            {
                return duration;
            }
        }

        public ITag Codec
        {
            get
            {
                return codec;
            }
        }

        public ITag Artist
        {
            get
            {
                return artist;
            }
        }

        public ITag Bpm
        {
            get
            {
                return bpm;
            }
        }

        public ITag Composer
        {
            get
            {
                return composer;
            }
        }

        public ITag Conductor
        {
            get
            {
                return conductor;
            }
        }

        /// <summary>
        /// Returns numeric tag 112; the Discs property returns the separate text tag 214.
        /// </summary>
        public ITag Disc
        {
            get
            {
                return disc;
            }
        }

        public ITag Genre
        {
            get
            {
                return genre;
            }
        }

        public ITag Grouping
        {
            get
            {
                return grouping;
            }
        }

        public ITag Lyrics
        {
            get
            {
                return lyrics;
            }
        }

        /// <summary>
        /// Returns the searchable tag 118, which is distinct from the album-level searchable title
        /// at 201.
        /// </summary>
        public ITag Title
        {
            get
            {
                return title;
            }
        }

        public ITag Track
        {
            get
            {
                return track;
            }
        }

        public ITag Tracks
        {
            get
            {
                return tracks;
            }
        }

        public ITag Year
        {
            get
            {
                return year;
            }
        }

        public ITag Artwork
        {
            get
            {
                return artwork;
            }
        }

        public ITag Uri
        {
            get
            {
                return uri;
            }
        }

        public ITag Weight
        {
            get
            {
                return weight;
            }
        }

        public ITag Availability
        {
            get
            {
                return availability;
            }
        }

        public ITag Isrc
        {
            get
            {
                return isrc;
            }
        }

        public ITag PurchasedAt
        {
            get
            {
                return purchasedAt;
            }
        }

        /// <summary>
        /// Returns key tag 200; AlbumId returns the separate key tag 199.
        /// </summary>
        public ITag Album
        {
            get
            {
                return album;
            }
        }

        public ITag AlbumId
        {
            get
            {
                return albumId;
            }
        }

        public ITag AlbumTitle
        {
            get
            {
                return albumTitle;
            }
        }

        /// <summary>
        /// The property name differs from its field albumArtist; the tag's name is album.artist,
        /// and it is articled like Artist.
        /// </summary>
        public ITag AlbumArtistName
        {
            get
            {
                return albumArtist;
            }
        }

        public ITag AlbumArtworkFilename
        {
            get
            {
                return albumArtworkFilename;
            }
        }

        public ITag AlbumArtworkCodec
        {
            get
            {
                return albumArtworkCodec;
            }
        }

        public ITag AlbumDiscs
        {
            get
            {
                return albumDiscs;
            }
        }

        public ITag AlbumYear
        {
            get
            {
                return albumYear;
            }
        }

        public ITag AlbumGenre
        {
            get
            {
                return albumGenre;
            }
        }

        public ITag Playlist
        {
            get
            {
                return playlist;
            }
        }

        public ITag Podcast
        {
            get
            {
                return podcast;
            }
        }

        public ITag Book
        {
            get
            {
                return book;
            }
        }

        public ITag Favourited
        {
            get
            {
                return favourited;
            }
        }

        public ITag FavouritedAt
        {
            get
            {
                return favouritedAt;
            }
        }

        /// <summary>
        /// Returns tag 211; Episodes returns tag 212.
        /// </summary>
        public ITag Episode
        {
            get
            {
                return episode;
            }
        }

        public ITag Episodes
        {
            get
            {
                return episodes;
            }
        }

        public ITag Provider
        {
            get
            {
                return provider;
            }
        }

        public ITag Discs
        {
            get
            {
                return discs;
            }
        }

        public ITag Work
        {
            get
            {
                return work;
            }
        }

        public ITag Movement
        {
            get
            {
                return movement;
            }
        }

        public ITag Author
        {
            get
            {
                return author;
            }
        }

        public ITag Narrator
        {
            get
            {
                return narrator;
            }
        }

        public ITag Performer
        {
            get
            {
                return performer;
            }
        }

        public ITag Publisher
        {
            get
            {
                return publisher;
            }
        }

        public ITag RecordLabelId
        {
            get
            {
                return recordLabelId;
            }
        }

        public ITag RecordLabelName
        {
            get
            {
                return recordLabelName;
            }
        }

        public ITag Published
        {
            get
            {
                return published;
            }
        }

        public ITag Website
        {
            get
            {
                return website;
            }
        }

        public ITag Location
        {
            get
            {
                return location;
            }
        }

        public ITag Details
        {
            get
            {
                return details;
            }
        }

        public ITag Rating
        {
            get
            {
                return rating;
            }
        }

        public ITag Extensions
        {
            get
            {
                return extensions;
            }
        }

        /// <summary>
        /// Returns tag 228, whose name uses the dotted form mime.type.
        /// </summary>
        public ITag MimeType
        {
            get
            {
               return mimeType;
            }
        }

        public ITag Mix
        {
            get
            {
                return mix;
            }
        }

        public ITag Language
        {
            get
            {
                return language;
            }
        }

        /// <summary>
        /// Ids 100 to 131 cover the track-level tags. Ids 113 and 117 are never declared, so
        /// HasTagWithId is false for them unless another realm adds them.
        /// </summary>
        private static readonly ITag type = Tag.CreateTagText(100, TagRealm.Audio, "type");
        private static readonly ITag description = Tag.CreateTagText(101, TagRealm.Audio, "description");
        private static readonly ITag channels = Tag.CreateTagNumeric(102, TagRealm.Audio, "channels");
        private static readonly ITag bitdepth = Tag.CreateTagNumeric(103, TagRealm.Audio, "bitdepth");
        /// <summary>
        /// The camel-case field sampleRate holds a tag whose name is all lower case.
        /// </summary>
        private static readonly ITag sampleRate = Tag.CreateTagNumeric(104, TagRealm.Audio, "samplerate");
        private static readonly ITag bitrate = Tag.CreateTagNumeric(105, TagRealm.Audio, "bitrate");
        private static readonly ITag duration = Tag.CreateTagNumeric(106, TagRealm.Audio, "duration");
        private static readonly ITag codec = Tag.CreateTagText(107, TagRealm.Audio, "codec");
        /// <summary>
        /// One of two articled tags in this realm; the other is album.artist at 202.
        /// </summary>
        private static readonly ITag artist = Tag.CreateTagArticled(108, TagRealm.Audio, "artist");
        private static readonly ITag bpm = Tag.CreateTagNumeric(109, TagRealm.Audio, "bpm");
        /// <summary>
        /// composer, conductor and title are the track-level searchable tags; album.title at 201 is
        /// searchable as well.
        /// </summary>
        private static readonly ITag composer = Tag.CreateTagSearchable(110, TagRealm.Audio, "composer");
        private static readonly ITag conductor = Tag.CreateTagSearchable(111, TagRealm.Audio, "conductor");
        private static readonly ITag disc = Tag.CreateTagNumeric(112, TagRealm.Audio, "disc");
        /// <summary>
        /// genre starts at 114, so 113 is skipped after disc (112).
        /// </summary>
        private static readonly ITag genre = Tag.CreateTagText(114, TagRealm.Audio, "genre");
        private static readonly ITag grouping = Tag.CreateTagText(115, TagRealm.Audio, "grouping");
        private static readonly ITag lyrics = Tag.CreateTagText(116, TagRealm.Audio, "lyrics");
        /// <summary>
        /// title is 118, so 117 is skipped after lyrics (116).
        /// </summary>
        private static readonly ITag title = Tag.CreateTagSearchable(118, TagRealm.Audio, "title");
        private static readonly ITag track = Tag.CreateTagNumeric(119, TagRealm.Audio, "track");
        private static readonly ITag tracks = Tag.CreateTagNumeric(120, TagRealm.Audio, "tracks");
        private static readonly ITag year = Tag.CreateTagNumeric(121, TagRealm.Audio, "year");
        /// <summary>
        /// Artwork and uri are created as text tags, like the text-based album artwork tags at
        /// 203 and 204.
        /// </summary>
        private static readonly ITag artwork = Tag.CreateTagText(122, TagRealm.Audio, "artwork");
        private static readonly ITag uri = Tag.CreateTagText(123, TagRealm.Audio, "uri");
        /// <summary>
        /// weight, availability and favourited are made as text tags, not numeric ones.
        /// </summary>
        private static readonly ITag weight = Tag.CreateTagText(124, TagRealm.Audio, "weight");
        private static readonly ITag availability = Tag.CreateTagText(125, TagRealm.Audio, "availability");
        private static readonly ITag favourited = Tag.CreateTagText(126, TagRealm.Audio, "favourited");
        private static readonly ITag recordLabelId = Tag.CreateTagText(127, TagRealm.Audio, "recordLabelId");
        private static readonly ITag recordLabelName = Tag.CreateTagText(128, TagRealm.Audio, "recordLabelName");
        private static readonly ITag isrc = Tag.CreateTagText(129, TagRealm.Audio, "isrc");

        /// <summary>
        /// purchased_at and favourited_at use underscore names, unlike the camel-case recordLabelId
        /// and recordLabelName above.
        /// </summary>
        private static readonly ITag purchasedAt = Tag.CreateTagText(130, TagRealm.Audio, "purchased_at");

        private static readonly ITag favouritedAt = Tag.CreateTagText(131, TagRealm.Audio, "favourited_at");

        /// <summary>
        /// albumId (199) and album (200) are the only key tags in this realm.
        /// </summary>
        private static readonly ITag albumId = Tag.CreateTagKey(199, TagRealm.Audio, "albumId");
        private static readonly ITag album = Tag.CreateTagKey(200, TagRealm.Audio, "album");
        /// <summary>
        /// The album title and artist tags mirror the kinds of the track-level title (searchable)
        /// and artist (articled).
        /// </summary>
        private static readonly ITag albumTitle = Tag.CreateTagSearchable(201, TagRealm.Audio, "album.title");
        private static readonly ITag albumArtist = Tag.CreateTagArticled(202, TagRealm.Audio, "album.artist");
        private static readonly ITag albumArtworkFilename = Tag.CreateTagText(203, TagRealm.Audio, "album.artwork.filename");
        private static readonly ITag albumArtworkCodec = Tag.CreateTagText(204, TagRealm.Audio, "album.artwork.codec");
        /// <summary>
        /// album.discs and album.year are numeric, like the track-level year.
        /// </summary>
        private static readonly ITag albumDiscs = Tag.CreateTagNumeric(205, TagRealm.Audio, "album.discs");
        private static readonly ITag albumYear = Tag.CreateTagNumeric(206, TagRealm.Audio, "album.year");
        private static readonly ITag albumGenre = Tag.CreateTagText(207, TagRealm.Audio, "album.genre");

        /// <summary>
        /// This text tag named playlist is separate from the Playlist realm's key tag at 300. The
        /// ids differ, so both can be held in the manager's id lookup.
        /// </summary>
        private static readonly ITag playlist = Tag.CreateTagText(208, TagRealm.Audio, "playlist");

        private static readonly ITag podcast = Tag.CreateTagText(209, TagRealm.Audio, "podcast");
        private static readonly ITag book = Tag.CreateTagText(210, TagRealm.Audio, "book");
        private static readonly ITag episode = Tag.CreateTagText(211, TagRealm.Audio, "Episode");
        /// <summary>
        /// This tag is passed to Add in the constructor, so the manager can find id 212 by
        /// number.
        /// </summary>
        private static readonly ITag episodes = Tag.CreateTagText(212, TagRealm.Audio, "episodes");
        /// <summary>
        /// Ids continue from 213 up to 216 for provider, discs, work and movement.
        /// </summary>
        private static readonly ITag provider = Tag.CreateTagText(213, TagRealm.Audio, "provider");
        private static readonly ITag discs = Tag.CreateTagText(214, TagRealm.Audio, "discs");
        private static readonly ITag work = Tag.CreateTagText(215, TagRealm.Audio, "work");
        private static readonly ITag movement = Tag.CreateTagText(216, TagRealm.Audio, "movement");

        /// <summary>
        /// Id 217 is skipped between movement (216) and author (218).
        /// </summary>
        private static readonly ITag author = Tag.CreateTagText(218, TagRealm.Audio, "author");
        private static readonly ITag narrator = Tag.CreateTagText(219, TagRealm.Audio, "narrator");

        private static readonly ITag performer = Tag.CreateTagText(220, TagRealm.Audio, "performer");

        private static readonly ITag publisher = Tag.CreateTagText(221, TagRealm.Audio, "publisher");
        private static readonly ITag published = Tag.CreateTagText(222, TagRealm.Audio, "published");

        private static readonly ITag website = Tag.CreateTagText(223, TagRealm.Audio, "website");
        private static readonly ITag location = Tag.CreateTagText(224, TagRealm.Audio, "location");
        private static readonly ITag details = Tag.CreateTagText(225, TagRealm.Audio, "details");
        private static readonly ITag rating = Tag.CreateTagText(226, TagRealm.Audio, "rating");
        private static readonly ITag extensions = Tag.CreateTagText(227, TagRealm.Audio, "extensions");
        /// <summary>
        /// The name is dotted, mime.type, while the field and property use camel case.
        /// </summary>
        private static readonly ITag mimeType = Tag.CreateTagText(228, TagRealm.Audio, "mime.type");
        private static readonly ITag mix = Tag.CreateTagText(229, TagRealm.Audio, "mix");
        private static readonly ITag language = Tag.CreateTagText(230, TagRealm.Audio, "language");
    }
}
