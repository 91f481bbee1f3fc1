// Stand-in for TIDAL: its web API, its auth host (the OAuth2 token grants and the device authorisation)
// and its login host (/authorize), all under one prefix. One account; the catalogue is seeded from
// Data/tidal.json, tokens, favourites and playlists are kept in memory.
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
    /// TIDAL stand-in. The device flow answers "authorization_pending" until the user code is approved
    /// (ApproveDevice, or a GET of the verification link); an expired or unknown bearer token gets 401.
    /// </summary>
    public sealed class Tidal : IWebService
    {
        private static readonly string[] kKinds = { "albums", "artists", "tracks", "playlists" };

        private readonly object iLock = new object();
        private readonly JsonObject iData;
        private readonly JsonNode iUserId;
        private readonly List<JsonObject> iPlaylists;
        private readonly Dictionary<string, bool> iAccessTokens = new Dictionary<string, bool>();
        private readonly HashSet<string> iRefreshTokens = new HashSet<string>();
        private readonly Dictionary<string, string> iDeviceCodes = new Dictionary<string, string>();
        private readonly HashSet<string> iApprovedUserCodes = new HashSet<string>();
        private readonly Dictionary<string, string> iLoginCodes = new Dictionary<string, string>();
        private readonly Dictionary<string, List<string>> iFavourites;
        private int iNext;

        public Tidal(WebServicesData aData)
        {
            iData = JsonNode.Parse(aData.ReadText("tidal.json")).AsObject();
            iUserId = iData["user"]["id"];
            iPlaylists = iData["playlists"].AsArray().Select(p => p.AsObject()).ToList();
            iFavourites = kKinds.ToDictionary(k => k, k => new List<string>());
        }

        public string Prefix => "tidal";

        /// <summary>What the user does on the verification page: the device code of this user code may now get its token.</summary>
        public void ApproveDevice(string aUserCode)
        {
            lock (iLock) iApprovedUserCodes.Add(aUserCode);
        }

        /// <summary>The access token is refused from now on, as when it outlives its expiry.</summary>
        public void Expire(string aAccessToken)
        {
            lock (iLock) iAccessTokens[aAccessToken] = true;
        }

        /// <summary>The refresh token is refused from now on, as when the user signs the app out elsewhere.</summary>
        public void RevokeRefreshToken(string aRefreshToken)
        {
            lock (iLock) iRefreshTokens.Remove(aRefreshToken);
        }

        public void Map(IEndpointRouteBuilder aRoutes)
        {
            // Redirects at once with a fresh code, with no sign-in and no check of client_id or
            // redirect_uri. It also leaves out the state parameter, which an OAuth 2.0 server
            // echoes back in the redirect whenever the request carries one.
            aRoutes.MapGet("authorize", (HttpRequest r) =>
            {
                var code = Guid.NewGuid().ToString("N");
                lock (iLock) iLoginCodes[code] = r.Query["code_challenge"];
                return Results.Redirect(r.Query["redirect_uri"] + "?code=" + code);
            });
            aRoutes.MapPost("oauth2/device_authorization", (HttpRequest r) =>
            {
                var deviceCode = Guid.NewGuid().ToString();
                string userCode;
                lock (iLock)
                {
                    userCode = "DEV" + ++iNext;
                    iDeviceCodes[deviceCode] = userCode;
                }
                var link = r.Host + "/tidal/device?userCode=" + userCode;
                return Json(new JsonObject { ["deviceCode"] = deviceCode, ["userCode"] = userCode, ["verificationUri"] = r.Host + "/tidal/device",
                    ["verificationUriComplete"] = link, ["expiresIn"] = 300, ["interval"] = 1 });
            });
            aRoutes.MapGet("device", (string userCode) =>
            {
                ApproveDevice(userCode);
                return Results.Content("Device approved.", "text/plain");
            });
            aRoutes.MapPost("oauth2/token", async (HttpRequest r) =>
            {
                var form = await r.ReadFormAsync();
                lock (iLock)
                {
                    switch (form["grant_type"].ToString())
                    {
                        case "authorization_code":
                            // The code_challenge_method parameter is ignored and the verifier is
                            // always hashed as S256. A client using the plain method of PKCE,
                            // which the standard allows, gets invalid_grant here.
                            return iLoginCodes.Remove(form["code"], out var challenge) && challenge == Challenge(form["code_verifier"])
                                ? Json(Issue(null)) : Error("invalid_grant");
                        case "refresh_token":
                            return iRefreshTokens.Contains(form["refresh_token"]) ? Json(Issue(form["refresh_token"])) : Error("invalid_grant");
                        // A device code never lapses in this stub, despite the expiresIn it
                        // reports. expired_token comes only for a code that is unknown or was
                        // already exchanged. Polling faster than the reported interval is never
                        // answered with slow_down.
                        case "urn:ietf:params:oauth:grant-type:device_code":
                            if (!iDeviceCodes.TryGetValue(form["device_code"], out var userCode))
                            {
                                return Error("expired_token");
                            }
                            if (!iApprovedUserCodes.Contains(userCode))
                            {
                                return Error("authorization_pending");
                            }
                            iDeviceCodes.Remove(form["device_code"]);
                            return Json(Issue(null));
                        default:
                            return Error("unsupported_grant_type");
                    }
                }
            });

            aRoutes.MapGet("sessions", (HttpRequest r) => Api(r, () =>
                new JsonObject { ["sessionId"] = Guid.NewGuid().ToString(), ["userId"] = iUserId.DeepClone(), ["countryCode"] = iData["user"]["countryCode"].DeepClone() }));
            aRoutes.MapPost("logout", (HttpRequest r) => Api(r, () =>
            {
                iAccessTokens.Remove(Bearer(r));
                return new JsonObject();
            }));
            aRoutes.MapGet("users/{id}", (HttpRequest r) => Api(r, () => new JsonObject { ["id"] = iUserId.DeepClone(), ["username"] = iData["user"]["username"].DeepClone() }));
            aRoutes.MapGet("users/{id}/subscription", (HttpRequest r) => Api(r, () => new JsonObject { ["highestSoundQuality"] = "LOSSLESS" }));

            foreach (var root in iData["roots"].AsObject())
            {
                aRoutes.MapGet(root.Key, (HttpRequest r) => Api(r, () => new JsonArray(root.Value.AsArray().Select(e => (JsonNode)new JsonObject
                {
                    ["name"] = e["name"].DeepClone(), ["path"] = e["path"].DeepClone(), ["image"] = e["image"]?.DeepClone(),
                    ["hasAlbums"] = e["albums"] != null, ["hasArtists"] = e["artists"] != null, ["hasPlaylists"] = e["playlists"] != null, ["hasTracks"] = e["tracks"] != null,
                }).ToArray())));
                aRoutes.MapGet(root.Key + "/{path}/{kind}", (string path, string kind, HttpRequest r) => Api(r, () =>
                {
                    var ids = root.Value.AsArray().FirstOrDefault(e => e["path"].ToString() == path)?[kind]?.AsArray();
                    return ids == null ? null : Page(r, ids.Select(id => Item(kind, id.ToString())));
                }));
            }
            foreach (var kind in kKinds)
            {
                aRoutes.MapGet(kind + "/{id}", (string id, HttpRequest r) => Api(r, () => Item(kind, id)));
            }
            aRoutes.MapGet("albums/{id}/tracks", (string id, HttpRequest r) => Api(r, () => Page(r, AlbumTracks(id))));
            aRoutes.MapGet("artists/{id}/albums", (string id, HttpRequest r) => Api(r, () => Page(r, ArtistAlbums(id).Select(a => Item("albums", a["id"].ToString())))));
            aRoutes.MapGet("artists/{id}/toptracks", (string id, HttpRequest r) => Api(r, () => Page(r, ArtistAlbums(id).SelectMany(a => AlbumTracks(a["id"].ToString())))));
            aRoutes.MapGet("playlists/{uuid}/tracks", (string uuid, HttpRequest r) => Api(r, () =>
                Playlist(uuid) is JsonObject p ? Page(r, p["tracks"].AsArray().Select(t => Item("tracks", t.ToString()))) : null));
            aRoutes.MapGet("search/{kind}", (string kind, string query, HttpRequest r) => Api(r, () =>
                Page(r, Ids(kind).Select(id => Item(kind, id)).Where(i => (i["title"] ?? i["name"]).ToString().Contains(query, StringComparison.OrdinalIgnoreCase)))));

            aRoutes.MapGet("users/{id}/favorites/ids", (HttpRequest r) => Api(r, () => new JsonObject
            {
                ["ALBUM"] = Numbers("albums"), ["ARTIST"] = Numbers("artists"), ["TRACK"] = Numbers("tracks"),
                ["PLAYLIST"] = new JsonArray(iFavourites["playlists"].Select(u => (JsonNode)u).ToArray()),
            }));
            aRoutes.MapGet("users/{id}/favorites/{kind}", (string kind, HttpRequest r) => Api(r, () =>
                Page(r, iFavourites[kind].Select(id => (JsonNode)new JsonObject { ["created"] = "2024-01-01T00:00:00", ["item"] = Item(kind, id) }))));
            aRoutes.MapPost("users/{id}/favorites/{kind}", async (string kind, HttpRequest r) =>
            {
                var form = await r.ReadFormAsync();
                var id = form[kind == "playlists" ? "uuid" : kind.TrimEnd('s') + "Id"].ToString();
                return Api(r, () =>
                {
                    if (Item(kind, id) == null)
                    {
                        return null;
                    }
                    if (!iFavourites[kind].Contains(id))
                    {
                        iFavourites[kind].Add(id);
                    }
                    return new JsonObject();
                });
            });
            aRoutes.MapDelete("users/{id}/favorites/{kind}/{itemId}", (string kind, string itemId, HttpRequest r) =>
                Api(r, () => iFavourites[kind].Remove(itemId) ? new JsonObject() : null));

            aRoutes.MapGet("users/{id}/playlists", (HttpRequest r) => Api(r, () =>
                Page(r, iPlaylists.Where(p => p["type"].ToString() == "USER").Select(p => Item("playlists", p["uuid"].ToString())))));
            aRoutes.MapPost("users/{id}/playlists", async (HttpRequest r) =>
            {
                var form = await r.ReadFormAsync();
                return Api(r, () =>
                {
                    var uuid = Guid.NewGuid().ToString();
                    iPlaylists.Add(new JsonObject { ["uuid"] = uuid, ["title"] = form["title"].ToString(), ["type"] = "USER", ["tracks"] = new JsonArray() });
                    return Item("playlists", uuid);
                });
            });
            aRoutes.MapDelete("playlists/{uuid}", (string uuid, HttpRequest r) => Api(r, () =>
                Playlist(uuid) is JsonObject p && p["type"].ToString() == "USER" && iPlaylists.Remove(p) ? new JsonObject() : null));
            aRoutes.MapPost("playlists/{uuid}/items", async (string uuid, HttpRequest r) =>
            {
                var form = await r.ReadFormAsync();
                return Api(r, () =>
                {
                    var ids = form["trackIds"].ToString().Split(',');
                    if (!(Playlist(uuid) is JsonObject p) || ids.Any(id => Item("tracks", id) == null))
                    {
                        return null;
                    }
                    foreach (var id in ids)
                    {
                        p["tracks"].AsArray().Add(int.Parse(id));
                    }
                    return JsonValue.Create(true);
                });
            });
            aRoutes.MapDelete("playlists/{uuid}/items/{start:int},{count:int}", (string uuid, int start, int count, HttpRequest r) => Api(r, () =>
            {
                var tracks = Playlist(uuid)?["tracks"].AsArray();
                if (tracks == null || start + count > tracks.Count)
                {
                    return null;
                }
                for (var i = 0; i < count; i++)
                {
                    tracks.RemoveAt(start);
                }
                return new JsonObject();
            }));
        }

        /// <summary>Runs an API call for a live bearer token; a null answer is a 404.</summary>
        private IResult Api(HttpRequest aRequest, Func<JsonNode> aCall)
        {
            lock (iLock)
            {
                if (!iAccessTokens.TryGetValue(Bearer(aRequest), out var expired) || expired)
                {
                    return Results.Unauthorized();
                }
                var answer = aCall();
                return answer == null ? Results.NotFound() : Json(answer);
            }
        }

        private static string Bearer(HttpRequest aRequest)
        {
            var header = aRequest.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ") ? header.Substring(7) : string.Empty;
        }

        private JsonObject Issue(string aRefreshToken)
        {
            var access = "at-" + ++iNext + "-" + Guid.NewGuid().ToString("N");
            var refresh = aRefreshToken ?? "rt-" + Guid.NewGuid().ToString("N");
            iAccessTokens[access] = false;
            iRefreshTokens.Add(refresh);
            // The reported expires_in is not enforced: an access token stays live until Expire or
            // logout, however long it is used.
            return new JsonObject { ["access_token"] = access, ["refresh_token"] = refresh, ["token_type"] = "Bearer", ["expires_in"] = 3600,
                ["user"] = new JsonObject { ["userId"] = iUserId.DeepClone() } };
        }

        /// <summary>The PKCE S256 challenge of a verifier: its SHA-256, base64url without padding.</summary>
        private static string Challenge(string aVerifier)
        {
            return Convert.ToBase64String(SHA256.HashData(Encoding.ASCII.GetBytes(aVerifier))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static IResult Json(JsonNode aNode)
        {
            return Results.Content(aNode.ToJsonString(), "application/json");
        }

        private static IResult Error(string aError)
        {
            return Results.Content(new JsonObject { ["error"] = aError, ["error_description"] = aError.Replace('_', ' ') }.ToJsonString(), "application/json", null, 400);
        }

        /// <summary>One page of a list, as the limit and offset of the query ask.</summary>
        private static JsonObject Page(HttpRequest aRequest, IEnumerable<JsonNode> aItems)
        {
            var items = aItems.ToList();
            var offset = int.TryParse(aRequest.Query["offset"], out var o) ? o : 0;
            var limit = int.TryParse(aRequest.Query["limit"], out var l) ? l : 50;
            return new JsonObject { ["limit"] = limit, ["offset"] = offset, ["totalNumberOfItems"] = items.Count,
                ["items"] = new JsonArray(items.Skip(offset).Take(limit).ToArray()) };
        }

        private JsonArray Numbers(string aKind)
        {
            return new JsonArray(iFavourites[aKind].Select(id => (JsonNode)int.Parse(id)).ToArray());
        }

        private IEnumerable<string> Ids(string aKind)
        {
            return aKind == "playlists" ? iPlaylists.Select(p => p["uuid"].ToString()) : iData[aKind].AsArray().Select(i => i["id"].ToString());
        }

        private JsonObject Find(string aKind, string aId)
        {
            return iData[aKind].AsArray().Select(i => i.AsObject()).FirstOrDefault(i => i["id"].ToString() == aId);
        }

        private JsonObject Playlist(string aUuid)
        {
            return iPlaylists.FirstOrDefault(p => p["uuid"].ToString() == aUuid);
        }

        private IEnumerable<JsonObject> ArtistAlbums(string aArtistId)
        {
            return iData["albums"].AsArray().Select(a => a.AsObject()).Where(a => a["artist"].ToString() == aArtistId);
        }

        private IEnumerable<JsonNode> AlbumTracks(string aAlbumId)
        {
            return iData["tracks"].AsArray().Where(t => t["album"].ToString() == aAlbumId).Select(t => Item("tracks", t["id"].ToString()));
        }

        /// <summary>An item as the API shows it, with its artist and album filled in; null when unknown.</summary>
        private JsonNode Item(string aKind, string aId)
        {
            if (aKind == "playlists")
            {
                var playlist = Playlist(aId)?.DeepClone().AsObject();
                if (playlist != null)
                {
                    var tracks = playlist["tracks"].AsArray().Select(t => Find("tracks", t.ToString())).ToList();
                    playlist.Remove("tracks");
                    playlist["numberOfTracks"] = tracks.Count;
                    playlist["duration"] = tracks.Sum(t => (int)t["duration"]);
                    playlist["creator"] = new JsonObject { ["id"] = playlist["type"].ToString() == "USER" ? iUserId.DeepClone() : 0 };
                }
                return playlist;
            }
            var item = kKinds.Contains(aKind) ? Find(aKind, aId)?.DeepClone().AsObject() : null;
            if (item == null || aKind == "artists")
            {
                return item;
            }
            item["allowStreaming"] = true;
            item["streamReady"] = true;
            item["streamStartDate"] = "2019-01-01T00:00:00";
            if (aKind == "albums")
            {
                var tracks = iData["tracks"].AsArray().Where(t => t["album"].ToString() == aId).ToList();
                item["numberOfTracks"] = tracks.Count;
                item["numberOfVolumes"] = 1;
                item["duration"] = tracks.Sum(t => (int)t["duration"]);
                item["artist"] = Find("artists", item["artist"].ToString()).DeepClone();
                return item;
            }
            var album = Find("albums", item["album"].ToString());
            item["volumeNumber"] = 1;
            item["album"] = new JsonObject { ["id"] = album["id"].DeepClone(), ["title"] = album["title"].DeepClone(), ["cover"] = album["cover"].DeepClone() };
            item["artist"] = Find("artists", album["artist"].ToString()).DeepClone();
            return item;
        }
    }
}
