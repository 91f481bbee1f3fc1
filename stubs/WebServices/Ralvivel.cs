// Stand-in for Ralvivel, the meta-service in front of Deezer and a radio catalogue: /v1/resources, the login form and access
// token, each service's root listing, paged containers, items, search, favourites, playlists and logout, over signed requests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace WebServices
{
    /// <summary>
    /// Serves the catalogue of Data/ralvivel.json to the services "deezer" (/v1/deezer) and "ralvivel.radios"
    /// (/v1/ralvivel/radios). Every request carries Authorization: Ralvivel device="..", time="..", token="..",
    /// signature=".." where the signature is the base64 HMAC-SHA256 of "method\ndevice\ntime\ntoken" with a partner
    /// secret; a bad one is refused (401, error "signature"), and so is a bad token where a login is needed (401, error
    /// "authentication"). A login is kept per device and service, favourites and playlists per user. A container pages
    /// through its ":value:" url, the value being "start-count".
    /// </summary>
    public sealed class Ralvivel : IWebService
    {
        private const int kPageSize = 10;
        private static readonly string[] kServices = { "deezer", "ralvivel.radios" };
        private static readonly string[] kLists = { "charts", "albums", "radios", "playlists", "favorites", "search" };
        private readonly object iLock = new object();
        private readonly JsonNode iData;
        private readonly Dictionary<string, string> iLogins = new Dictionary<string, string>();
        private readonly Dictionary<string, (string Login, string User)> iTokens = new Dictionary<string, (string, string)>();
        private readonly Dictionary<string, HashSet<string>> iFavourites = new Dictionary<string, HashSet<string>>();
        private readonly Dictionary<string, List<(string Id, string Title, List<string> Tracks)>> iPlaylists =
            new Dictionary<string, List<(string, string, List<string>)>>();
        private int iNextId = 900;

        public Ralvivel(WebServicesData aData)
        {
            iData = JsonNode.Parse(aData.ReadText("ralvivel.json"));
        }

        public string Prefix => "ralvivel";

        /// <summary>Forgets every login and access token, as when they expire.</summary>
        public void ExpireTokens()
        {
            lock (iLock)
            {
                iLogins.Clear();
                iTokens.Clear();
            }
        }

        private sealed record Call(HttpRequest Request, string Service, string Device, string User)
        {
            public string Url(string aPath) => Base(Request, Service) + "/" + aPath;
            public JsonArray Id(string aType, string aId) => new JsonArray(Service, aType, aId);
        }

        private static string Base(HttpRequest aRequest, string aService) =>
            $"{aRequest.Scheme}://{aRequest.Host}/ralvivel/v1/{aService.Replace('.', '/')}";

        public void Map(IEndpointRouteBuilder aRoutes)
        {
            aRoutes.MapGet("/v1/resources", (HttpContext aContext) => Serve(aContext, "ralvivel", false, c => Listing(c, "resources", "Resources",
                kServices.Select(s => (JsonNode)new JsonObject { ["id"] = new JsonArray(s, "directory", s), ["title"] = s, ["url"] = Base(c.Request, s) }))));
            aRoutes.MapGet("/v1/login", (HttpContext aContext, string service) => Serve(aContext, service, false, c =>
                iLogins.TryGetValue(c.Device + "|" + service, out string token) ? Token(c, token) : LoginForm(c)));
            aRoutes.MapPost("/v1/login", async (HttpContext aContext) =>
            {
                IFormCollection form = await aContext.Request.ReadFormAsync();
                return Serve(aContext, form["service"], false, c =>
                {
                    if (!iData["users"].AsArray().Any(u => (string)u["username"] == form["username"] && (string)u["password"] == form["password"]))
                    {
                        throw new RefusedException("authentication", "Wrong username or password");
                    }
                    string token = Guid.NewGuid().ToString("N");
                    iLogins[c.Device + "|" + c.Service] = token;
                    iTokens[token] = (c.Device + "|" + c.Service, form["username"].ToString());
                    return Token(c, token);
                });
            });
            foreach (string service in kServices)
            {
                MapService(aRoutes.MapGroup("/v1/" + service.Replace('.', '/')), service);
            }
        }

        private void MapService(IEndpointRouteBuilder aRoutes, string aService)
        {
            aRoutes.MapGet("", (HttpContext aContext) => Serve(aContext, aService, true, c => Listing(c, "index", "Ralvivel",
                new[] { "Top tracks", "Albums", "Radio", "My playlists", "My favourites", "Search", "Log out" }
                    .Zip(kLists.Append("logout"), (title, id) => (JsonNode)Item(c, "directory", id, title, id)))));
            foreach (string list in kLists)
            {
                aRoutes.MapGet("/" + list + "/{range?}", (HttpContext aContext, string range, string q, string type) =>
                    Serve(aContext, aService, true, c => List(c, list, range, q, type)));
            }
            aRoutes.MapGet("/track/{id}", (HttpContext aContext, string id) => Serve(aContext, aService, true, c => Track(c, Find("tracks", id), null)));
            aRoutes.MapGet("/album/{id}", (HttpContext aContext, string id) => Serve(aContext, aService, true, c => Album(c, Find("albums", id), true)));
            aRoutes.MapGet("/artist/{id}", (HttpContext aContext, string id) => Serve(aContext, aService, true, c => Artist(c, Find("artists", id), true)));
            aRoutes.MapGet("/radio/{id}", (HttpContext aContext, string id) => Serve(aContext, aService, true, c => Radio(c, Find("radios", id))));
            aRoutes.MapGet("/playlist/{id}", (HttpContext aContext, string id) => Serve(aContext, aService, true, c => Playlist(c, Playlist(c, id), true)));
            aRoutes.MapGet("/favorite/{verb}/{type}/{id}", (HttpContext aContext, string verb, string type, string id) => Serve(aContext, aService, true, c =>
            {
                bool changed = verb == "insert" ? Favourites(c).Add(type + "/" + id) : Favourites(c).Remove(type + "/" + id);
                return Message(c, "favorite." + verb, changed ? "Done" : "Nothing to change");
            }));
            aRoutes.MapGet("/playlist/insert/{track}", (HttpContext aContext, string track, string p) => Serve(aContext, aService, true, c =>
            {
                if (p == null)
                {
                    return Form(c, "playlist", "Add to playlist", "playlist/insert/" + track, Field(c, "p", "select",
                        Playlists(c).Select(x => (x.Id, x.Title)).Append(("new", "New playlist"))));
                }
                if (p == "new")
                {
                    return Form(c, "playlist.new", "New playlist", "playlist/create/" + track, Field(c, "name", "text", new (string, string)[0]));
                }
                Playlist(c, p).Tracks.Add(Find("tracks", track)["id"].ToString());
                return Message(c, "playlist.insert", "Added");
            }));
            aRoutes.MapGet("/playlist/create/{track}", (HttpContext aContext, string track, string name) => Serve(aContext, aService, true, c =>
            {
                Playlists(c).Add(((iNextId++).ToString(), name, new List<string> { Find("tracks", track)["id"].ToString() }));
                return Message(c, "playlist.create", "Created");
            }));
            aRoutes.MapGet("/playlist/remove/{id}/{track}", (HttpContext aContext, string id, string track) => Serve(aContext, aService, true, c =>
                Message(c, "playlist.remove", Playlist(c, id).Tracks.Remove(track) ? "Removed" : "Nothing to remove")));
            aRoutes.MapGet("/playlist/delete/{id}", (HttpContext aContext, string id) => Serve(aContext, aService, true, c =>
            {
                Playlists(c).Remove(Playlist(c, id));
                return Message(c, "playlist.delete", "Deleted");
            }));
            aRoutes.MapGet("/logout", (HttpContext aContext) => Serve(aContext, aService, true, c =>
            {
                iTokens.Remove(iLogins[c.Device + "|" + c.Service]);
                iLogins.Remove(c.Device + "|" + c.Service);
                return Message(c, "logout", "Logged out");
            }));
        }

        /// <summary>
        /// Checks the signature, then the token (only where aLoginNeeded), and answers from the state under the lock.
        /// </summary>
        private IResult Serve(HttpContext aContext, string aService, bool aLoginNeeded, Func<Call, JsonNode> aAnswer)
        {
            var request = aContext.Request;
            var fields = Regex.Matches(request.Headers.Authorization.ToString(), "(\\w+)=\"([^\"]*)\"")
                .GroupBy(m => m.Groups[1].Value).ToDictionary(g => g.Key, g => g.First().Groups[2].Value);
            string Part(string aName) => fields.TryGetValue(aName, out string value) ? value : "";
            string device = Part("device");
            string token = Part("token");
            string signed = string.Join("\n", request.Method, device, Part("time"), token);
            bool signatureGood = long.TryParse(Part("time"), out long time)
                && Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - time) < 300
                && iData["secrets"].AsArray().Any(s => Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes((string)s), Encoding.UTF8.GetBytes(signed))) == Part("signature"));
            lock (iLock)
            {
                try
                {
                    if (!signatureGood)
                    {
                        throw new RefusedException("signature", "The request signature is wrong");
                    }
                    string user = iTokens.TryGetValue(token, out var login) && login.Login == device + "|" + aService ? login.User : null;
                    if (aLoginNeeded && user == null)
                    {
                        throw new RefusedException("authentication", "Log in first");
                    }
                    return Results.Content(aAnswer(new Call(request, aService, device, user)).ToJsonString(), "application/json");
                }
                catch (RefusedException e)
                {
                    var error = new JsonObject { ["id"] = new JsonArray("ralvivel", "error", e.Id), ["message"] = e.Message };
                    return Results.Content(error.ToJsonString(), "application/json", Encoding.UTF8, e.Id == "notfound" ? 404 : 401);
                }
            }
        }

        private sealed class RefusedException : Exception
        {
            public RefusedException(string aId, string aMessage) : base(aMessage)
            {
                Id = aId;
            }

            public string Id { get; }
        }

        private JsonNode Find(string aKey, string aId) =>
            iData[aKey].AsArray().FirstOrDefault(x => (string)x["id"] == aId) ?? throw new RefusedException("notfound", aKey + " " + aId);

        private HashSet<string> Favourites(Call aCall) =>
            iFavourites.TryGetValue(aCall.User, out var set) ? set : iFavourites[aCall.User] = new HashSet<string>();

        private List<(string Id, string Title, List<string> Tracks)> Playlists(Call aCall) =>
            iPlaylists.TryGetValue(aCall.User, out var list) ? list : iPlaylists[aCall.User] = new List<(string, string, List<string>)>();

        private (string Id, string Title, List<string> Tracks) Playlist(Call aCall, string aId) =>
            Playlists(aCall).FirstOrDefault(x => x.Id == aId) is var playlist && playlist.Tracks != null ? playlist : throw new RefusedException("notfound", "playlist " + aId);

        /// <summary>One page of a list; search keeps the items whose title holds q, of the type asked.</summary>
        private JsonNode List(Call aCall, string aList, string aRange, string aQuery, string aType)
        {
            IEnumerable<JsonNode> Of(string aKey) => iData[aKey].AsArray().Where(x => aList != "search" || ((string)x["title"]).Contains(aQuery ?? "", StringComparison.OrdinalIgnoreCase));
            var items = (aList == "search" ? aType : aList) switch
            {
                "charts" or "track" => Of("tracks").Select(x => Track(aCall, x, null)),
                "albums" or "album" => Of("albums").Select(x => Album(aCall, x, false)),
                "artist" => Of("artists").Select(x => Artist(aCall, x, false)),
                "radios" or "radio" => Of("radios").Select(x => Radio(aCall, x)),
                "playlists" or "playlist" => Playlists(aCall).Where(x => aList != "search" || x.Title.Contains(aQuery ?? "", StringComparison.OrdinalIgnoreCase))
                    .Select(x => Playlist(aCall, x, false)),
                "favorites" => Favourites(aCall).Select(f => f.Split('/')).Select(f => f[0] switch
                {
                    "track" => Track(aCall, Find("tracks", f[1]), null),
                    "album" => Album(aCall, Find("albums", f[1]), false),
                    "artist" => Artist(aCall, Find("artists", f[1]), false),
                    _ => Radio(aCall, Find("radios", f[1])),
                }),
                _ => Enumerable.Empty<JsonNode>(),
            };
            var all = items.ToList();
            string[] range = (aRange ?? "0-" + kPageSize).Split('-');
            int offset = int.Parse(range[0]);
            string query = aList == "search" ? $"?q={Uri.EscapeDataString(aQuery ?? "")}&type={aType}" : "";
            var listing = Listing(aCall, aList, aList == "search" ? aType + "s" : aList, all.Skip(offset).Take(int.Parse(range[1])));
            listing["url"] = aCall.Url(aList) + query;
            var content = listing["content"];
            content["collection"] = new JsonObject { ["size"] = all.Count, ["limit"] = kPageSize, ["offset"] = offset };
            content["pagination"] = new JsonObject
            {
                ["next"] = offset + kPageSize < all.Count ? aCall.Url($"{aList}/{offset + kPageSize}-{kPageSize}{query}") : null,
                ["prev"] = offset > 0 ? aCall.Url($"{aList}/{Math.Max(0, offset - kPageSize)}-{kPageSize}{query}") : null,
                ["pages"] = new JsonObject
                {
                    ["url"] = aCall.Url(aList + "/:value:" + query),
                    ["current"] = offset / kPageSize + 1,
                    ["values"] = new JsonArray(Enumerable.Range(1, Math.Max(1, (all.Count + kPageSize - 1) / kPageSize)).Select(n => (JsonNode)n).ToArray()),
                },
            };
            return listing;
        }

        private static JsonObject Item(Call aCall, string aType, string aId, string aTitle, string aPath) =>
            new JsonObject { ["id"] = aCall.Id(aType, aId), ["title"] = aTitle, ["url"] = aCall.Url(aPath) };

        private static JsonObject Listing(Call aCall, string aId, string aTitle, IEnumerable<JsonNode> aEntries) =>
            new JsonObject { ["id"] = aCall.Id("listing", aId), ["title"] = aTitle, ["content"] = new JsonObject { ["entries"] = new JsonArray(aEntries.ToArray()) } };

        private static JsonNode Message(Call aCall, string aId, string aTitle) =>
            new JsonObject { ["id"] = aCall.Id("message", aId), ["title"] = aTitle };

        private static JsonNode Token(Call aCall, string aToken) =>
            new JsonObject { ["id"] = aCall.Id("accesstoken", "token"), ["token"] = aToken, ["time"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };

        private static JsonNode Form(Call aCall, string aId, string aTitle, string aPath, params JsonNode[] aFields) =>
            new JsonObject
            {
                ["id"] = aCall.Id("form", aId), ["title"] = aTitle, ["url"] = aCall.Url(aPath), ["fields"] = new JsonArray(aFields),
                ["buttons"] = new JsonArray(new JsonObject { ["id"] = aCall.Id("button", "submit"), ["type"] = "submit", ["title"] = "OK", ["url"] = aCall.Url(aPath) }),
            };

        private static JsonNode Field(Call aCall, string aId, string aType, IEnumerable<(string, string)> aOptions, string aValue = null) =>
            new JsonObject
            {
                ["id"] = aCall.Id("field", aId), ["type"] = aType, ["title"] = aId, ["value"] = aValue, ["required"] = aType != "hidden",
                ["options"] = new JsonObject(aOptions.Select(o => KeyValuePair.Create(o.Item1, (JsonNode)o.Item2))),
            };

        private static JsonNode LoginForm(Call aCall)
        {
            var form = (JsonObject)Form(aCall, "login", "Log in", "", Field(aCall, "service", "hidden", new (string, string)[0], aCall.Service),
                Field(aCall, "username", "text", new (string, string)[0]), Field(aCall, "password", "password", new (string, string)[0]));
            string login = $"{aCall.Request.Scheme}://{aCall.Request.Host}/ralvivel/v1/login";
            form["url"] = login;
            form["buttons"][0]["url"] = login;
            return form;
        }

        private JsonArray Actions(Call aCall, string aType, string aId, string aPlaylist)
        {
            bool favourite = Favourites(aCall).Contains(aType + "/" + aId);
            string verb = favourite ? "remove" : "insert";
            var actions = new JsonArray(Item(aCall, "action", "favorite." + verb, favourite ? "Remove from favourites" : "Add to favourites", $"favorite/{verb}/{aType}/{aId}"));
            if (aType == "track")
            {
                actions.Add(Item(aCall, "action", "playlist.insert", "Add to playlist", "playlist/insert/" + aId));
            }
            if (aPlaylist != null)
            {
                actions.Add(Item(aCall, "action", "playlist.remove", "Remove from playlist", $"playlist/remove/{aPlaylist}/{aId}"));
            }
            return actions;
        }

        private JsonNode Track(Call aCall, JsonNode aTrack, string aPlaylist)
        {
            string id = (string)aTrack["id"];
            var album = Find("albums", (string)aTrack["album"]);
            var artist = Find("artists", (string)aTrack["artist"]);
            var track = Item(aCall, "track", id, (string)aTrack["title"], "track/" + id);
            track["duration"] = (int)aTrack["duration"];
            track["album"] = Item(aCall, "album", (string)album["id"], (string)album["title"], "album/" + album["id"]);
            track["artist"] = Item(aCall, "artist", (string)artist["id"], (string)artist["title"], "artist/" + artist["id"]);
            track["streams"] = new JsonArray(new JsonObject { ["id"] = aCall.Id("stream", id), ["url"] = aCall.Url("stream/" + id) });
            track["actions"] = Actions(aCall, "track", id, aPlaylist);
            return track;
        }

        private JsonNode Album(Call aCall, JsonNode aAlbum, bool aWithTracks)
        {
            string id = (string)aAlbum["id"];
            var tracks = iData["tracks"].AsArray().Where(t => (string)t["album"] == id).ToList();
            var artist = Find("artists", (string)aAlbum["artist"]);
            var album = Item(aCall, "album", id, (string)aAlbum["title"], "album/" + id);
            album["release"] = (string)aAlbum["release"];
            album["size"] = tracks.Count;
            album["artist"] = Item(aCall, "artist", (string)artist["id"], (string)artist["title"], "artist/" + artist["id"]);
            album["actions"] = Actions(aCall, "album", id, null);
            if (aWithTracks)
            {
                album["content"] = new JsonObject { ["entries"] = new JsonArray(tracks.Select(t => Track(aCall, t, null)).ToArray()) };
            }
            return album;
        }

        private JsonNode Artist(Call aCall, JsonNode aArtist, bool aWithAlbums)
        {
            string id = (string)aArtist["id"];
            var artist = Item(aCall, "artist", id, (string)aArtist["title"], "artist/" + id);
            artist["actions"] = Actions(aCall, "artist", id, null);
            if (aWithAlbums)
            {
                artist["content"] = new JsonObject { ["entries"] = new JsonArray(iData["albums"].AsArray().Where(a => (string)a["artist"] == id).Select(a => Album(aCall, a, false)).ToArray()) };
            }
            return artist;
        }

        private JsonNode Radio(Call aCall, JsonNode aRadio)
        {
            string id = (string)aRadio["id"];
            var radio = Item(aCall, "radio", id, (string)aRadio["title"], "radio/" + id);
            radio["slogan"] = (string)aRadio["slogan"];
            radio["streams"] = new JsonArray(new JsonObject { ["id"] = aCall.Id("stream", id), ["url"] = aCall.Url("stream/" + id) });
            radio["actions"] = Actions(aCall, "radio", id, null);
            return radio;
        }

        private JsonNode Playlist(Call aCall, (string Id, string Title, List<string> Tracks) aPlaylist, bool aWithTracks)
        {
            var playlist = Item(aCall, "playlist", aPlaylist.Id, aPlaylist.Title, "playlist/" + aPlaylist.Id);
            playlist["size"] = aPlaylist.Tracks.Count;
            playlist["actions"] = new JsonArray(Item(aCall, "action", "playlist.delete", "Delete playlist", "playlist/delete/" + aPlaylist.Id));
            if (aWithTracks)
            {
                playlist["content"] = new JsonObject { ["entries"] = new JsonArray(aPlaylist.Tracks.Select(t => Track(aCall, Find("tracks", t), aPlaylist.Id)).ToArray()) };
            }
            return playlist;
        }
    }
}
