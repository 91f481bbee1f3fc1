// Stand-in for the Qobuz web API (api.json/0.2): login, the catalogue, favourites, the user's playlists and purchases, in the snake_case JSON the app's Qobuz client reads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace WebServices
{
    /// <summary>
    /// GET or POST /qobuz/service/method?app_id=...[&amp;user_auth_token=...]: user/login (username and
    /// the MD5 of the password) hands out a token; the catalogue calls answer from Data/qobuz.json,
    /// the user calls from per-user state in memory. Lists page by limit (50) and offset. A token
    /// that is unknown or expired answers 401, as does a user call without one; an unknown id 404.
    /// </summary>
    public sealed class Qobuz : IWebService
    {
        private readonly object iLock = new object();
        private readonly List<JsonObject> iUsers, iGenres, iArtists, iAlbums, iPlaylists;
        private readonly Dictionary<string, JsonObject> iTracks = new Dictionary<string, JsonObject>();
        private readonly Dictionary<string, JsonObject> iTrackAlbums = new Dictionary<string, JsonObject>();
        private readonly Dictionary<string, JsonObject> iTokens = new Dictionary<string, JsonObject>();
        private readonly Dictionary<string, HashSet<string>> iFavourites = new Dictionary<string, HashSet<string>>();
        private int iNextPlaylistId = 9100;

        public Qobuz(WebServicesData aData)
        {
            var data = JsonNode.Parse(aData.ReadText("qobuz.json"));
            List<JsonObject> Read(string aName) => data[aName].AsArray().Select(n => n.AsObject()).ToList();
            iUsers = Read("users");
            iGenres = Read("genres");
            iArtists = Read("artists");
            iAlbums = Read("albums");
            iPlaylists = Read("playlists");
            foreach (var album in iAlbums)
            {
                int number = 0;
                foreach (var track in album["tracks"].AsArray().Select(t => t.AsObject()))
                {
                    // Tracks are numbered straight through the album, one to the last, whereas
                    // Qobuz numbers them within each disc and gives the disc in media_number.
                    track["track_number"] = ++number;
                    iTracks[Id(track)] = track;
                    iTrackAlbums[Id(track)] = album;
                }
            }
        }

        public string Prefix => "qobuz";

        /// <summary>Makes every token handed to the user invalid, as when a login expires.</summary>
        public void ExpireTokens(string aLogin)
        {
            lock (iLock)
            {
                foreach (var token in iTokens.Where(t => (string)t.Value["login"] == aLogin).Select(t => t.Key).ToList())
                {
                    iTokens.Remove(token);
                }
            }
        }

        public void Map(IEndpointRouteBuilder aRoutes)
        {
            Route(aRoutes, "user/login", false, (q, user) =>
            {
                user = iUsers.FirstOrDefault(u => (string)u["login"] == q["username"] && Md5((string)u["password"]) == q["password"]);
                if (user == null)
                {
                    return null;
                }
                string token = Guid.NewGuid().ToString("N");
                iTokens[token] = user;
                return new JsonObject { ["user_auth_token"] = token, ["user"] = User(user) };
            }, StatusCodes.Status401Unauthorized);
            Route(aRoutes, "genre/list", false, (q, user) => new JsonObject { ["genres"] = Page(q, iGenres.Select(g => g.DeepClone())) });
            Route(aRoutes, "album/getFeatured", false, (q, user) => new JsonObject
            {
                ["albums"] = Page(q, InGenres(q, iAlbums).Where(a => a["featured"].AsArray().Any(f => (string)f == q["type"])).Select(a => Album(a, null))),
            });
            Route(aRoutes, "album/get", false, (q, user) => Find(iAlbums, q["album_id"]) is JsonObject album ? Album(album, q) : null);
            Route(aRoutes, "artist/get", false, (q, user) =>
            {
                var artist = Find(iArtists, q["artist_id"]);
                if (artist == null)
                {
                    return null;
                }
                var result = Artist(artist);
                result["albums"] = Page(q, iAlbums.Where(a => (int)a["artist_id"] == (int)artist["id"]).Select(a => Album(a, null)));
                return result;
            });
            Route(aRoutes, "playlist/getFeatured", false, (q, user) => new JsonObject
            {
                ["playlists"] = Page(q, InGenres(q, iPlaylists.Where(p => p["owner_id"] == null)).Select(p => Playlist(p, null))),
            });
            Route(aRoutes, "playlist/get", false, (q, user) => Visible(q["playlist_id"], user) is JsonObject playlist ? Playlist(playlist, q) : null);
            Route(aRoutes, "catalog/search", false, (q, user) =>
            {
                string query = q["query"];
                bool Matches(JsonNode aName) => ((string)aName).Contains(query, StringComparison.OrdinalIgnoreCase);
                var found = new Dictionary<string, IEnumerable<JsonNode>>
                {
                    ["albums"] = iAlbums.Where(a => Matches(a["title"]) || Matches(Find(iArtists, a["artist_id"])["name"])).Select(a => Album(a, null)),
                    ["artists"] = iArtists.Where(a => Matches(a["name"])).Select(Artist),
                    ["tracks"] = iTracks.Values.Where(t => Matches(t["title"])).Select(Track),
                    ["playlists"] = iPlaylists.Where(p => p["owner_id"] == null && Matches(p["name"])).Select(p => Playlist(p, null)),
                };
                return Kinds(q, found);
            });
            Route(aRoutes, "favorite/getUserFavorites", true, (q, user) =>
            {
                var result = Kinds(q, new Dictionary<string, IEnumerable<JsonNode>>
                {
                    ["albums"] = Favourites(user, "albums").Select(id => Album(Find(iAlbums, id), null)),
                    ["artists"] = Favourites(user, "artists").Select(id => Artist(Find(iArtists, id))),
                    ["tracks"] = Favourites(user, "tracks").Select(id => Track(iTracks[id])),
                });
                result["user"] = User(user);
                return result;
            });
            Route(aRoutes, "favorite/create", true, (q, user) => ChangeFavourites(q, user, true));
            Route(aRoutes, "favorite/delete", true, (q, user) => ChangeFavourites(q, user, false));
            Route(aRoutes, "playlist/getUserPlaylists", true, (q, user) => new JsonObject
            {
                ["user"] = User(user),
                ["playlists"] = Page(q, iPlaylists.Where(p => (q["filter"] != "subscriber" && (int?)p["owner_id"] == (int)user["id"])
                    || (q["filter"] != "owner" && Favourites(user, "playlists").Contains(Id(p)))).Select(p => Playlist(p, null))),
            });
            Route(aRoutes, "playlist/create", true, (q, user) =>
            {
                var playlist = new JsonObject
                {
                    ["id"] = iNextPlaylistId++, ["name"] = (string)q["name"], ["owner_id"] = (int)user["id"],
                    ["is_public"] = q["is_public"] == "1", ["tracks"] = new JsonArray(),
                };
                iPlaylists.Add(playlist);
                return Playlist(playlist, null);
            });
            Route(aRoutes, "playlist/delete", true, (q, user) => Owned(q, user) is JsonObject playlist && iPlaylists.Remove(playlist) ? Success() : null);
            Route(aRoutes, "playlist/addTracks", true, (q, user) =>
            {
                var playlist = Owned(q, user);
                var ids = Ids(q["track_ids"]);
                if (playlist == null || !ids.All(iTracks.ContainsKey))
                {
                    return null;
                }
                foreach (var id in ids)
                {
                    playlist["tracks"].AsArray().Add(long.Parse(id));
                }
                return Playlist(playlist, null);
            });
            Route(aRoutes, "playlist/deleteTracks", true, (q, user) =>
            {
                var playlist = Owned(q, user);
                if (playlist == null)
                {
                    return null;
                }
                var ids = Ids(q["playlist_track_ids"]);
                playlist["tracks"] = new JsonArray(playlist["tracks"].AsArray().Where(t => !ids.Contains(t.ToString())).Select(t => t.DeepClone()).ToArray());
                return Playlist(playlist, null);
            });
            Route(aRoutes, "purchase/getUserPurchases", true, (q, user) =>
            {
                var purchases = user["purchases"];
                var result = Kinds(q, new Dictionary<string, IEnumerable<JsonNode>>
                {
                    ["albums"] = purchases["albums"].AsArray().Select(id => Album(Find(iAlbums, (string)id), null)),
                    ["tracks"] = purchases["tracks"].AsArray().Select(id => Track(iTracks[(string)id])),
                });
                result["user"] = User(user);
                return result;
            });
        }

        /// <summary>
        /// Maps one call for GET and POST. The handler runs under the lock with the token's user
        /// (null without a token) and answers null for an unknown id.
        /// </summary>
        private void Route(IEndpointRouteBuilder aRoutes, string aPath, bool aUserCall, Func<IQueryCollection, JsonObject, JsonObject> aHandler, int aNullStatus = StatusCodes.Status404NotFound)
        {
            aRoutes.MapMethods("/" + aPath, new[] { "GET", "POST" }, (HttpRequest aRequest) =>
            {
                var q = aRequest.Query;
                // Any app_id that is not empty is accepted, whereas Qobuz refuses an app_id it
                // does not know.
                if (string.IsNullOrEmpty(q["app_id"]))
                {
                    return Error(StatusCodes.Status400BadRequest, "app_id parameter is missing");
                }
                lock (iLock)
                {
                    JsonObject user = null;
                    string token = q["user_auth_token"];
                    if ((token != null && !iTokens.TryGetValue(token, out user)) || (aUserCall && user == null))
                    {
                        return Error(StatusCodes.Status401Unauthorized, "User authentication is required");
                    }
                    var result = aHandler(q, user);
                    return result == null ? Error(aNullStatus, "Not found or not allowed") : Results.Content(result.ToJsonString(), "application/json");
                }
            });
        }

        private JsonObject ChangeFavourites(IQueryCollection aQuery, JsonObject aUser, bool aAdd)
        {
            var kinds = new Dictionary<string, Func<string, bool>>
            {
                ["albums"] = id => Find(iAlbums, id) != null,
                ["artists"] = id => Find(iArtists, id) != null,
                ["tracks"] = iTracks.ContainsKey,
            };
            foreach (var kind in kinds)
            {
                var ids = Ids(aQuery[kind.Key.TrimEnd('s') + "_ids"]);
                if (!ids.All(kind.Value))
                {
                    return null;
                }
                foreach (var id in ids)
                {
                    if (aAdd)
                    {
                        Favourites(aUser, kind.Key).Add(id);
                    }
                    else
                    {
                        Favourites(aUser, kind.Key).Remove(id);
                    }
                }
            }
            return Success();
        }

        private HashSet<string> Favourites(JsonObject aUser, string aKind)
        {
            string key = aUser["login"] + "/" + aKind;
            if (!iFavourites.TryGetValue(key, out HashSet<string> ids))
            {
                iFavourites[key] = ids = new HashSet<string>();
            }
            return ids;
        }

        private JsonObject Owned(IQueryCollection aQuery, JsonObject aUser)
        {
            var playlist = Find(iPlaylists, aQuery["playlist_id"]);
            return playlist != null && (int?)playlist["owner_id"] == (int)aUser["id"] ? playlist : null;
        }

        private JsonObject Visible(string aId, JsonObject aUser)
        {
            var playlist = Find(iPlaylists, aId);
            bool visible = playlist != null && (playlist["owner_id"] == null || (bool)playlist["is_public"] || (int)playlist["owner_id"] == (int?)aUser?["id"]);
            return visible ? playlist : null;
        }

        private static IEnumerable<JsonObject> InGenres(IQueryCollection aQuery, IEnumerable<JsonObject> aItems)
        {
            var genres = Ids(aQuery["genre_id"]).Concat(Ids(aQuery["genre_ids"])).ToList();
            return genres.Count == 0 ? aItems : aItems.Where(i => genres.Contains(i["genre_id"].ToString()));
        }

        /// <summary>The kinds named by the type parameter (all of them without one), each as a page.</summary>
        private static JsonObject Kinds(IQueryCollection aQuery, Dictionary<string, IEnumerable<JsonNode>> aKinds)
        {
            var result = new JsonObject();
            foreach (var kind in aKinds.Where(k => string.IsNullOrEmpty(aQuery["type"]) || k.Key == aQuery["type"]))
            {
                result[kind.Key] = Page(aQuery, kind.Value);
            }
            return result;
        }

        private static JsonObject Page(IQueryCollection aQuery, IEnumerable<JsonNode> aItems)
        {
            int limit = int.TryParse(aQuery["limit"], out int l) ? l : 50;
            int offset = int.TryParse(aQuery["offset"], out int o) ? o : 0;
            var items = aItems.ToList();
            return new JsonObject
            {
                ["total"] = items.Count, ["limit"] = limit, ["offset"] = offset,
                ["items"] = new JsonArray(items.Skip(offset).Take(limit).ToArray()),
            };
        }

        private JsonObject Album(JsonObject aAlbum, IQueryCollection aTracksPage)
        {
            var tracks = aAlbum["tracks"].AsArray().Select(t => t.AsObject()).ToList();
            var genre = Find(iGenres, aAlbum["genre_id"]);
            var result = new JsonObject
            {
                ["id"] = (string)aAlbum["id"], ["title"] = (string)aAlbum["title"],
                ["artist"] = Artist(Find(iArtists, aAlbum["artist_id"])),
                ["genre"] = new JsonObject { ["id"] = (int)genre["id"], ["name"] = (string)genre["name"], ["slug"] = (string)genre["slug"] },
                ["tracks_count"] = tracks.Count, ["duration"] = tracks.Sum(t => (int)t["duration"]),
                ["release_date_original"] = (string)aAlbum["released"], ["streamable"] = true,
            };
            if (aTracksPage != null)
            {
                result["tracks"] = Page(aTracksPage, tracks.Select(Track));
            }
            return result;
        }

        private JsonObject Artist(JsonObject aArtist)
        {
            return new JsonObject
            {
                ["id"] = (int)aArtist["id"], ["name"] = (string)aArtist["name"],
                ["albums_count"] = iAlbums.Count(a => (int)a["artist_id"] == (int)aArtist["id"]),
            };
        }

        private JsonObject Track(JsonObject aTrack)
        {
            var album = iTrackAlbums[Id(aTrack)];
            var artist = Find(iArtists, album["artist_id"]);
            return new JsonObject
            {
                ["id"] = (long)aTrack["id"], ["title"] = (string)aTrack["title"], ["duration"] = (int)aTrack["duration"],
                ["track_number"] = (int)aTrack["track_number"], ["media_number"] = 1, ["streamable"] = true,
                ["performer"] = new JsonObject { ["id"] = (int)artist["id"], ["name"] = (string)artist["name"] },
                ["album"] = new JsonObject { ["id"] = (string)album["id"], ["title"] = (string)album["title"] },
            };
        }

        private JsonObject Playlist(JsonObject aPlaylist, IQueryCollection aTracksPage)
        {
            var tracks = aPlaylist["tracks"].AsArray().Select(t => iTracks[t.ToString()]).ToList();
            var owner = iUsers.FirstOrDefault(u => (int)u["id"] == (int?)aPlaylist["owner_id"]);
            var result = new JsonObject
            {
                ["id"] = (int)aPlaylist["id"], ["name"] = (string)aPlaylist["name"],
                ["owner"] = owner == null ? new JsonObject { ["id"] = 0, ["name"] = "Qobuz" } : new JsonObject { ["id"] = (int)owner["id"], ["name"] = (string)owner["login"] },
                ["is_public"] = owner == null || (bool)aPlaylist["is_public"], ["is_featured"] = owner == null,
                ["tracks_count"] = tracks.Count, ["duration"] = tracks.Sum(t => (int)t["duration"]),
            };
            if (aTracksPage != null && aTracksPage["extra"] == "tracks")
            {
                result["tracks"] = Page(aTracksPage, tracks.Select(Track));
            }
            return result;
        }

        private static JsonObject User(JsonObject aUser)
        {
            return new JsonObject { ["id"] = (int)aUser["id"], ["login"] = (string)aUser["login"] };
        }

        private static JsonObject Success()
        {
            return new JsonObject { ["status"] = "success" };
        }

        private static IResult Error(int aStatus, string aMessage)
        {
            var error = new JsonObject { ["status"] = "error", ["code"] = aStatus, ["message"] = aMessage };
            return Results.Content(error.ToJsonString(), "application/json", null, aStatus);
        }

        private static JsonObject Find(IEnumerable<JsonObject> aItems, object aId)
        {
            return aItems.FirstOrDefault(i => Id(i) == aId?.ToString());
        }

        private static string Id(JsonObject aItem)
        {
            return aItem["id"].ToString();
        }

        private static List<string> Ids(string aList)
        {
            return (aList ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
        }

        private static string Md5(string aText)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(aText))).ToLowerInvariant();
        }
    }
}
