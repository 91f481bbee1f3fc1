/*
 * Declares the playlist tag set: a key tag at 300, description tags at 301 and 302, item tags from
 * 303 to 312, a category tag at 313, and three action tags counting down from 399. The constructor
 * passes the global realm to the base class and hands each tag with the initialiser to the base
 * Add. The properties return the static fields.
 */
using System;

namespace CyreTro.Os.App
{
    internal class TagRealmPlaylist : TagRealmBase, ITagRealmPlaylist
    {
        public TagRealmPlaylist(ITagManagerInitialiser aInitialiser, ITagRealmGlobal aGlobal)
            : base(aGlobal)
        {
            // playlist (300) is the only key tag in this realm.
            Add(playlist, aInitialiser);

            Add(playlistType, aInitialiser);
            Add(playlistTitle, aInitialiser);

            // Item tags 303 to 312 follow, and only duration among them is numeric. track and
            // tracks are text tags here, whereas the audio realm's own track and tracks tags are
            // numeric.
            Add(artist, aInitialiser);
            Add(title, aInitialiser);
            Add(duration, aInitialiser);
            Add(uri, aInitialiser);
            Add(lastModified, aInitialiser);
            Add(version, aInitialiser);
            Add(created, aInitialiser);
            Add(track, aInitialiser);
            Add(tracks, aInitialiser);
            Add(index, aInitialiser);

            Add(playlistCategory, aInitialiser);

            // The action tags are added delete, removeFrom, addTo, which is ascending id order:
            // 397, 398, 399.
            Add(delete, aInitialiser);
            Add(removeFrom, aInitialiser);
            Add(addTo, aInitialiser);
        }

        #region ITagRealmPlaylist

        /// <summary>
        /// Returns key tag 300. Its name matches the audio realm's text tag at 208, but the ids
        /// differ.
        /// </summary>
        public ITag Playlist
        {
            get
            {
                return playlist;
            }
        }

        // Playlist description
        public ITag PlaylistType
        {
            get
            {
                return playlistType;
            }
        }

        public ITag PlaylistTitle
        {
            get
            {
                return playlistTitle;
            }
        }

        // Playlist items
        public ITag Artist
        {
            get
            {
                return artist;
            }
        }

        public ITag Title
        {
            get
            {
                return title;
            }
        }

        public ITag Duration
        {
            get
            {
                return duration;
            }
        }

        public ITag Uri
        {
            get
            {
                return uri;
            }
        }

        public ITag LastModified
        {
            get
            {
                return lastModified;
            }
        }

        public ITag Version
        {
            get
            {
                return version;
            }
        }

        public ITag Created
        {
            get
            {
                return created;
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

        public ITag Index
        {
            get
            {
                return index;
            }
        }

        public ITag PlaylistCategory
        {
            get
            {
                return playlistCategory;
            }
        }

        /// <summary>
        /// Returns 399, the top id of the 300 to 399 range this realm uses.
        /// </summary>
        public ITag AddTo
        {
            get
            {
                return addTo;
            }
        }

        public ITag RemoveFrom
        {
            get
            {
                return removeFrom;
            }
        }

        public ITag Delete
        {
            get
            {
                return delete;
            }
        }

        #endregion //ITagRealmPlaylist

        private static readonly ITag playlist = Tag.CreateTagKey(300, TagRealm.Playlist, "playlist");

        private static readonly ITag playlistType = Tag.CreateTagText(301, TagRealm.Playlist, "playlist.type");
        private static readonly ITag playlistTitle = Tag.CreateTagText(302, TagRealm.Playlist, "playlist.title");

        private static readonly ITag artist = Tag.CreateTagText(303, TagRealm.Playlist, "artist");
        private static readonly ITag title = Tag.CreateTagText(304, TagRealm.Playlist, "title");
        private static readonly ITag duration = Tag.CreateTagNumeric(305, TagRealm.Playlist, "duration");
        private static readonly ITag uri = Tag.CreateTagText(306, TagRealm.Playlist, "uri");
        private static readonly ITag lastModified = Tag.CreateTagText(307, TagRealm.Playlist, "last.modified");
        private static readonly ITag version = Tag.CreateTagText(308, TagRealm.Playlist, "version");
        private static readonly ITag created = Tag.CreateTagText(309, TagRealm.Playlist, "created");
        private static readonly ITag track = Tag.CreateTagText(310, TagRealm.Playlist, "track");
        private static readonly ITag tracks = Tag.CreateTagText(311, TagRealm.Playlist, "tracks");
        private static readonly ITag index = Tag.CreateTagText(312, TagRealm.Playlist, "index");

        private static readonly ITag playlistCategory = Tag.CreateTagText(313, TagRealm.Playlist, "playlist.cateogry");

        /// <summary>
        /// Action ids are given from the top of the range downward: addTo 399, removeFrom 398,
        /// delete 397. This leaves 314 to 396 free.
        /// </summary>
        private static readonly ITag addTo = Tag.CreateTagText(399, TagRealm.Playlist, "playlist.addto");
        private static readonly ITag removeFrom = Tag.CreateTagText(398, TagRealm.Playlist, "playlist.removeFrom");
        private static readonly ITag delete = Tag.CreateTagText(397, TagRealm.Playlist, "playlist.delete");
    }
}
