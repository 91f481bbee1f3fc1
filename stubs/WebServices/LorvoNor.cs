// Stand-in for the LorvoNor radio service: its channel and category lists, the player's favourites and the login.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace WebServices
{
    /// <summary>
    /// GET /lorvonor/channels.json and /lorvonor/categories.json: the lists of Data/lorvonor.json.
    /// POST /lorvonor/login.json (form username, password): <c>{"token"}</c> for a known user, else 401.
    /// GET /lorvonor/player/favorites.php?action=list|add|remove&amp;id&amp;login&amp;token: the user's
    /// favourite channel ids (list answers them as an array); a token not issued to that login gets 401.
    /// </summary>
    public sealed class LorvoNor : IWebService
    {
        private readonly JsonNode iData;
        private readonly Dictionary<string, List<string>> iFavourites;
        private readonly Dictionary<string, string> iTokens = new Dictionary<string, string>();

        public LorvoNor(WebServicesData aData)
        {
            iData = JsonNode.Parse(aData.ReadText("lorvonor.json"));
            iFavourites = iData["users"].AsArray().ToDictionary(u => (string)u["login"],
                u => u["favourites"].AsArray().Select(f => (string)f).ToList());
        }

        public string Prefix => "lorvonor";

        /// <summary>A new session token for the user, or null for an unknown login or a wrong password.</summary>
        public string Login(string aLogin, string aPassword)
        {
            if (!iData["users"].AsArray().Any(u => (string)u["login"] == aLogin && (string)u["password"] == aPassword))
            {
                return null;
            }
            lock (iTokens)
            {
                var token = Guid.NewGuid().ToString("N");
                iTokens[token] = aLogin;
                return token;
            }
        }

        public void Map(IEndpointRouteBuilder aRoutes)
        {
            aRoutes.MapGet("/channels.json", () => Results.Content(iData["channels"].ToJsonString(), "application/json"));
            aRoutes.MapGet("/categories.json", () => Results.Content(iData["categories"].ToJsonString(), "application/json"));
            aRoutes.MapPost("/login.json", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                var token = Login(form["username"], form["password"]);
                return token == null ? Results.Unauthorized() : Results.Json(new { token });
            });
            aRoutes.MapGet("/player/favorites.php", (string action, string id, string login, string token) =>
            {
                lock (iTokens)
                {
                    if (token == null || !iTokens.TryGetValue(token, out var user) || user != login)
                    {
                        return Results.Unauthorized();
                    }
                    var favourites = iFavourites[login];
                    switch (action)
                    {
                        case "list":
                            return Results.Json(favourites);
                        case "add":
                            if (!favourites.Contains(id))
                            {
                                favourites.Add(id);
                            }
                            return Results.Json(new { status = "ok" });
                        case "remove":
                            favourites.Remove(id);
                            return Results.Json(new { status = "ok" });
                        default:
                            return Results.BadRequest();
                    }
                }
            });
        }
    }
}
