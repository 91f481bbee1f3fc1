// Stand-in web services: TuneIn's OPML directory (Browse, Describe, Search, Account, Preset), from Data/tunein.json.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace WebServices
{
    /// <summary>
    /// A small station and show tree, search by text, sign-in by username and password, and each
    /// user's presets kept in folders. Every reply is {head{title,status}, body[]}; a wrong
    /// partnerId (400) or password (401) is told by the head's status. Stream links name the real
    /// Tune.ashx host: the player, not the app, resolves them.
    /// </summary>
    public sealed class TuneIn : IWebService
    {
        private const string kTuneLink = "http://opml.radiotime.com/Tune.ashx?id=";

        private readonly JsonNode iData;
        private readonly object iLock = new object();
        private int iNextFolder = 100;

        public TuneIn(WebServicesData aData)
        {
            iData = JsonNode.Parse(aData.ReadText("tunein.json"));
        }

        public string Prefix => "tunein";

        public void Map(IEndpointRouteBuilder aRoutes)
        {
            aRoutes.Map("Browse.ashx", (HttpRequest r) => Answer(r, Browse));
            aRoutes.Map("Describe.ashx", (HttpRequest r) => Answer(r, Describe));
            aRoutes.Map("Search.ashx", (HttpRequest r) => Answer(r, Search));
            aRoutes.Map("Account.ashx", (HttpRequest r) => Answer(r, q => User(q) == null ? Fault(401, "Invalid username or password") : Reply(new JsonArray())));
            aRoutes.Map("Preset.ashx", (HttpRequest r) => Answer(r, Preset));
        }

        private IResult Answer(HttpRequest aRequest, Func<Query, JsonObject> aHandler)
        {
            var query = new Query(aRequest);
            JsonObject reply;
            lock (iLock)
            {
                reply = query["partnerId"] != (string)iData["partnerId"] ? Fault(400, "Invalid partnerId") : aHandler(query);
            }
            // Every reply here is JSON, whatever the render argument says; TuneIn's OPML service
            // answers in XML unless render=json is asked for.
            return Results.Text(reply.ToJsonString(), "application/json");
        }

        private JsonObject Browse(Query aQuery)
        {
            string id = aQuery["id"];
            switch (aQuery["c"])
            {
                case "presets":
                    var folders = Folders(aQuery["username"]).Where(f => aQuery["folderId"] == null || (string)f["guide_id"] == aQuery["folderId"]);
                    return Reply(folders.SelectMany(f => f["presets"].AsArray().Select(p => Item(aQuery, (string)p))));
                case "popular":
                    return Reply(Items("stations").Where(s => (bool)s["popular"]).Select(s => Item(aQuery, (string)s["guide_id"])));
                case "schedule":
                    return Reply(Find(id)["schedule"].AsArray().Select(e => e.DeepClone()));
                case "topics":
                    return Reply(Find(id)["topics"].AsArray().Select(t => Copy(t, "URL", kTuneLink + (string)t["guide_id"])));
            }
            if (id == null)
            {
                return Reply(Items("categories").Select(c => Entry("link", c, aQuery.Base + "Browse.ashx?id=" + c["guide_id"])));
            }
            var category = Items("categories").FirstOrDefault(c => (string)c["guide_id"] == id);
            if (category == null)
            {
                return Find(id) == null ? Fault(404, "No such id") : Reply(new[] { Item(aQuery, id) });
            }
            return Reply(new[] { "stations", "shows" }.Select(kind => new JsonObject
            {
                ["element"] = "outline",
                ["text"] = char.ToUpper(kind[0]) + kind.Substring(1),
                ["key"] = kind,
                ["children"] = new JsonArray(category[kind].AsArray().Select(i => (JsonNode)Item(aQuery, (string)i)).ToArray())
            }));
        }

        private JsonObject Describe(Query aQuery)
        {
            var item = Find(aQuery["id"]);
            if (item == null)
            {
                return Fault(404, "No such id");
            }
            var described = Copy(item, "is_preset", IsPreset(aQuery, aQuery["id"]));
            described["has_schedule"] = item["schedule"]?.AsArray().Count > 0;
            described["has_topics"] = item["topics"]?.AsArray().Count > 0;
            described["title"] = item["text"]?.DeepClone();
            return Reply(new[] { described });
        }

        /// <summary>
        /// Stations match on name or slogan (c=artist: on the artist playing now), shows on name.
        /// </summary>
        private JsonObject Search(Query aQuery)
        {
            string text = aQuery["query"] ?? string.Empty;
            bool shows = aQuery["types"] == "show";
            Func<JsonNode, bool> match = aQuery["c"] == "artist"
                ? i => Contains(i["current_artist"], text)
                : i => Contains(i["text"], text) || Contains(i["slogan"], text);
            return Reply(Items(shows ? "shows" : "stations").Where(match).Select(i => Item(aQuery, (string)i["guide_id"])));
        }

        private JsonObject Preset(Query aQuery)
        {
            if (aQuery["c"] == "listFolders")
            {
                return Reply(Folders(aQuery["username"]).Select(f => new JsonObject
                {
                    ["guide_id"] = f["guide_id"]?.DeepClone(),
                    ["text"] = f["text"]?.DeepClone(),
                    ["url"] = aQuery.Base + "Browse.ashx?c=presets&folderId=" + f["guide_id"],
                    ["is_default"] = f["is_default"]?.DeepClone()
                }));
            }
            var user = User(aQuery);
            if (user == null)
            {
                return Fault(401, "Invalid username or password");
            }
            var folders = user["folders"].AsArray();
            var folder = folders.FirstOrDefault(f => aQuery["folderId"] == null ? (bool?)f["is_default"] == true : (string)f["guide_id"] == aQuery["folderId"]);
            switch (aQuery["c"])
            {
                case "add":
                    if (folder == null || Find(aQuery["id"]) == null)
                    {
                        return Fault(404, "No such folder or id");
                    }
                    folder["presets"].AsArray().Add(aQuery["id"]);
                    return Reply(new JsonArray());
                case "remove":
                    foreach (var presets in folders.Select(f => f["presets"].AsArray()))
                    {
                        foreach (var preset in presets.Where(p => (string)p == aQuery["id"]).ToList())
                        {
                            presets.Remove(preset);
                        }
                    }
                    return Reply(new JsonArray());
                case "addFolder":
                    folders.Add(new JsonObject { ["guide_id"] = "f" + iNextFolder++, ["text"] = aQuery["name"], ["presets"] = new JsonArray() });
                    return Reply(new[] { new JsonObject { ["text"] = "Folder added" } });
                case "removeFolder":
                    folders.Remove(folder);
                    return Reply(new JsonArray());
                case "renameFolder":
                    if (folder != null)
                    {
                        folder["text"] = aQuery["name"];
                    }
                    return Reply(new JsonArray());
            }
            return Fault(400, "Unknown command");
        }

        private JsonObject Item(Query aQuery, string aId)
        {
            var item = Find(aId);
            bool station = aId.StartsWith("s");
            var entry = Entry(station ? "audio" : "link", item, station ? kTuneLink + aId : aQuery.Base + "Browse.ashx?id=" + aId);
            entry["subtext"] = item["subtext"]?.DeepClone();
            entry["current_track"] = item["current_song"]?.DeepClone();
            entry["is_preset"] = IsPreset(aQuery, aId);
            return entry;
        }

        private static JsonObject Entry(string aType, JsonNode aItem, string aUrl)
        {
            return new JsonObject { ["element"] = "outline", ["type"] = aType, ["text"] = aItem["text"]?.DeepClone(), ["URL"] = aUrl, ["guide_id"] = aItem["guide_id"]?.DeepClone() };
        }

        private bool IsPreset(Query aQuery, string aId)
        {
            return Folders(aQuery["username"]).Any(f => f["presets"].AsArray().Any(p => (string)p == aId));
        }

        private JsonNode User(Query aQuery)
        {
            return Items("users").FirstOrDefault(u => (string)u["username"] == aQuery["username"] && (string)u["password"] == aQuery["password"]);
        }

        private JsonNode[] Folders(string aUsername)
        {
            var user = Items("users").FirstOrDefault(u => (string)u["username"] == aUsername);
            return user == null ? new JsonNode[0] : user["folders"].AsArray().ToArray();
        }

        private JsonNode Find(string aId)
        {
            return Items("stations").Concat(Items("shows")).FirstOrDefault(i => (string)i["guide_id"] == aId);
        }

        private JsonNode[] Items(string aName)
        {
            return iData[aName].AsArray().ToArray();
        }

        private static JsonObject Copy(JsonNode aItem, string aName, JsonNode aValue)
        {
            var copy = aItem.DeepClone().AsObject();
            copy[aName] = aValue;
            return copy;
        }

        private static bool Contains(JsonNode aValue, string aText)
        {
            return ((string)aValue ?? string.Empty).Contains(aText, StringComparison.OrdinalIgnoreCase);
        }

        private static JsonObject Reply(System.Collections.Generic.IEnumerable<JsonNode> aBody)
        {
            return new JsonObject { ["head"] = new JsonObject { ["status"] = 200 }, ["body"] = new JsonArray(aBody.ToArray()) };
        }

        private static JsonObject Fault(int aStatus, string aTitle)
        {
            return new JsonObject { ["head"] = new JsonObject { ["status"] = aStatus, ["title"] = aTitle }, ["body"] = new JsonArray() };
        }

        /// <summary>A request's query values, and the address its service links start with.</summary>
        private sealed class Query
        {
            private readonly IQueryCollection iQuery;

            public Query(HttpRequest aRequest)
            {
                iQuery = aRequest.Query;
                Base = aRequest.Scheme + "://" + aRequest.Host + "/tunein/";
            }

            public string Base { get; }

            public string this[string aName] => iQuery.TryGetValue(aName, out var value) ? (string)value : null;
        }
    }
}
