/*
 * Defines the browse tags as static text tags in two id blocks, each exposed through a property:
 * 2000 to 2016 for browse categories, and 2100 to 2103 for the id, key, link and hint entries. The
 * constructor calls the base class without a global realm, and hands each tag with the initialiser
 * to the base Add.
 */
namespace CyreTro.Os.App
{
    internal class TagRealmBrowse : TagRealmBase, ITagRealmBrowse
    {
        /// <summary>
        /// The registration order differs from id order. sortable (2016) is added sixth, favourites
        /// (2004) comes after purchased, and artists (2012) follows genres (2006).
        /// </summary>
        public TagRealmBrowse(ITagManagerInitialiser aInitialiser)
        {
            Add(browseNew, aInitialiser);
            Add(rising, aInitialiser);
            Add(featured, aInitialiser);
            Add(purchased, aInitialiser);
            Add(favourites, aInitialiser);
            Add(sortable, aInitialiser);
            Add(more, aInitialiser);
            Add(genres, aInitialiser);
            Add(artists, aInitialiser);
            Add(userContent, aInitialiser);
            Add(playlists, aInitialiser);
            Add(popular, aInitialiser);
            Add(press, aInitialiser);
            Add(bestSellers, aInitialiser);
            Add(topAlbums, aInitialiser);
            Add(trending, aInitialiser);
            Add(editorPicks, aInitialiser);

            // The second block, 2100 to 2103, is added after all the category tags, in id order.
            Add(id, aInitialiser);
            Add(key, aInitialiser);
            Add(link, aInitialiser);
            Add(hint, aInitialiser);
        }

        #region ITagRealmBrowse

        /// <summary>
        /// The property is New but the field is browseNew, because new is a C# keyword and cannot
        /// name a field without the @ prefix.
        /// </summary>
        public ITag New
        {
            get
            {
                return browseNew;
            }
        }

        public ITag More
        {
            get
            {
                return more;
            }
        }

        public ITag Rising
        {
            get
            {
                return rising;
            }
        }

        public ITag Featured
        {
            get
            {
                return featured;
            }
        }

        public ITag Purchased
        {
            get
            {
                return purchased;
            }
        }

        public ITag Sortable
        {
            get
            {
                return sortable;
            }
        }

        public ITag Genres
        {
            get
            {
                return genres;
            }
        }

        public ITag Artists
        {
            get
            {
                return artists;
            }
        }

        public ITag UserContent
        {
            get
            {
                return userContent;
            }
        }

        public ITag Playlists
        {
            get
            {
                return playlists;
            }
        }

        public ITag Popular
        {
            get
            {
                return popular;
            }
        }

        public ITag Press
        {
            get
            {
                return press;
            }
        }

        public ITag BestSellers
        {
            get
            {
                return bestSellers;
            }
        }

        public ITag TopAlbums
        {
            get
            {
                return topAlbums;
            }
        }

        public ITag Trending
        {
            get
            {
                return trending;
            }
        }

        public ITag EditorPicks
        {
            get
            {
                return editorPicks;
            }
        }

        /// <summary>
        /// Returns tag 2004, which in id order sits between purchased and more.
        /// </summary>
        public ITag Favourites
        {
            get
            {
                return favourites;
            }
        }

        /// <summary>
        /// Returns text tag 2100; the Container realm has its own tag named id at 403.
        /// </summary>
        public ITag Id
        {
            get
            {
                return id;
            }
        }

        public ITag Key
        {
            get
            {
                return key;
            }
        }

        public ITag Link
        {
            get
            {
                return link;
            }
        }

        public ITag Hint
        {
            get
            {
                return hint;
            }
        }
        #endregion //ITagRealmBrowse

        /// <summary>
        /// The category ids run contiguously from 2000 to 2016.
        /// </summary>
        private static readonly ITag browseNew = Tag.CreateTagText(2000, TagRealm.Browse, "new");
        private static readonly ITag rising = Tag.CreateTagText(2001, TagRealm.Browse, "rising");
        private static readonly ITag featured = Tag.CreateTagText(2002, TagRealm.Browse, "featured");
        private static readonly ITag purchased = Tag.CreateTagText(2003, TagRealm.Browse, "purchased");
        private static readonly ITag favourites = Tag.CreateTagText(2004, TagRealm.Browse, "favourites");
        private static readonly ITag more = Tag.CreateTagText(2005, TagRealm.Browse, "more");
        private static readonly ITag genres = Tag.CreateTagText(2006, TagRealm.Browse, "genres");
        /// <summary>
        /// Names of more than one word use underscores, as in user_content, best_sellers and
        /// top_albums.
        /// </summary>
        private static readonly ITag userContent = Tag.CreateTagText(2007, TagRealm.Browse, "user_content");
        private static readonly ITag playlists = Tag.CreateTagText(2008, TagRealm.Browse, "playlists");
        private static readonly ITag popular = Tag.CreateTagText(2009, TagRealm.Browse, "popular");
        private static readonly ITag press = Tag.CreateTagText(2010, TagRealm.Browse, "press");
        private static readonly ITag bestSellers = Tag.CreateTagText(2011, TagRealm.Browse, "best_sellers");
        private static readonly ITag artists = Tag.CreateTagText(2012, TagRealm.Browse, "artists");
        private static readonly ITag topAlbums = Tag.CreateTagText(2013, TagRealm.Browse, "top_albums");
        private static readonly ITag trending = Tag.CreateTagText(2014, TagRealm.Browse, "trending");
        private static readonly ITag editorPicks = Tag.CreateTagText(2015, TagRealm.Browse, "editor_Picks");
        private static readonly ITag sortable = Tag.CreateTagText(2016, TagRealm.Browse, "sortable");

        /// <summary>
        /// The second block starts at 2100, so 2017 to 2099 go unused in this realm.
        /// </summary>
        private static readonly ITag id = Tag.CreateTagText(2100, TagRealm.Browse, "id");
        private static readonly ITag key = Tag.CreateTagText(2101, TagRealm.Browse, "key");
        private static readonly ITag link = Tag.CreateTagText(2102, TagRealm.Browse, "link");
        private static readonly ITag hint = Tag.CreateTagText(2103, TagRealm.Browse, "hint");
    }
}
