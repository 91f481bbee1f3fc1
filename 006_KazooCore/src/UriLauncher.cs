/*
 * Turns a URI's query string into MvvmCross messenger requests. Launch splits the query into
 * key/value pairs, then publishes one request each for room, server, select, view and location, in
 * that order, when the key is present. A URI without a query does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MvvmCross.Plugins.Messenger;
using MvvmCross.Platform;

namespace Kazoo.Core
{
    class UriLauncher
    {
        public UriLauncher()
        { }

        public void Launch(Uri aUri)
        {
            if (aUri.Query.Length > 0)
            {
                // The leading '?' is dropped. For example, "?room=Kitchen&select=music" gives the
                // keys room and select. A block with no '=' maps its key to empty text, and a
                // repeated key keeps every value in the lookup.
                var queryString = aUri.Query.Substring(1);
                var queryStringBlocks = queryString.Split('&');
                // Only the text between the first and second '=' becomes the value, so "a=b=c"
                // yields "b".
                var query = queryStringBlocks.ToLookup(c => c.Split('=').First(), c => Unescape(c.Split('=').ElementAtOrDefault(1)));

                var messenger = Mvx.Resolve<IMvxMessenger>();
                var room = GetRoom(query);
                if (room != null)
                {
                    messenger.Publish(new MessageRequestRoomName(this, room));
                }
                var server = GetServer(query);
                if (server != null)
                {
                    messenger.Publish(new MessageRequestMediaServer(this, server));
                }
                var tile = GetTile(query);
                if (tile != null)
                {
                    messenger.Publish(new MessageRequestSelectTile(this, tile));
                }
                var view = GetView(query);
                if (view != null)
                {
                    messenger.Publish(new MessageRequestViewModel(this, view));
                }
                var location = GetLocation(query);
                if (location != null)
                {
                    messenger.Publish(new MessageRequestBrowseLocation(this, location));
                }
            }
        }

        private string Unescape(string aString)
        {
            if (!String.IsNullOrEmpty(aString))
            {
                return Uri.UnescapeDataString(aString);
            }
            return String.Empty;
        }

        private string GetRoom(ILookup<string, string> aOptions)
        {
            if (aOptions.Contains("room"))
            {
                // Only the first value of a repeated key is used, and the other getters do the
                // same.
                return aOptions["room"].First();
            }

            return null;
        }

        private string GetServer(ILookup<string, string> aOptions)
        {
            if (aOptions.Contains("server"))
            {
                return aOptions["server"].First();
            }

            return null;
        }

        /// <summary>
        /// Lowercase aliases mapped to tile names; any other select value passes through unchanged
        /// in its original case.
        /// </summary>
        static IDictionary<string, string> kLegacyTileMappings = new Dictionary<string, string>()
        {
            { "music", "My Music" },
            { "playlists", "My Playlists" }
        };

        private string GetTile(ILookup<string, string> aOptions)
        {
            if (aOptions.Contains("select"))
            {
                string tile = aOptions["select"].First();
                // Matching ignores case, so "Music" becomes "My Music".
                if (kLegacyTileMappings.ContainsKey(tile.ToLowerInvariant()))
                {
                    tile = kLegacyTileMappings[tile.ToLowerInvariant()];
                }
                return tile;
            }

            return null;
        }

        private string GetLocation(ILookup<string, string> aOptions)
        {
            if (aOptions.Contains("location"))
            {
                return aOptions["location"].First();
            }

            return null;
        }

        static IDictionary<string, Type> kLegacyViewMappings = new Dictionary<string, Type>()
        {
            { "fullscreenheaderinfo", typeof(NowPlayingFullscreenViewModel) },
        };

        private Type GetView(ILookup<string, string> aOptions)
        {
            if (aOptions.Contains("view"))
            {
                string view = aOptions["view"].First();
                // Unlike tile aliases, view aliases match case-sensitively. Any other value is
                // resolved with Type.GetType, which returns null for an unknown name, and then no
                // view message is published.
                if (kLegacyViewMappings.ContainsKey(view))
                {
                    return kLegacyViewMappings[view];
                }
                return Type.GetType(view);
            }

            return null;
        }
    }
}
