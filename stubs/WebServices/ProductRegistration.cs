// Stand-in for the maker's product registration service: the registration query (JSON) and the registration form, with "remind me later".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace WebServices
{
    /// <summary>
    /// POST /registration/api/product-registrations/ takes an install's products (JSON: products
    /// with sn, overrideIgnore, installId), keeps them and answers with the link of the
    /// registration page ("callback", empty when there is nothing to ask) and the next contact
    /// ("nextCheckin", RFC 1123). The page, GET .../register?installId=..., posts its form to
    /// POST .../register: SerialNumbers registers them, MaybeLater=True puts the install off
    /// for two weeks (overrideIgnore asks anyway).
    /// </summary>
    public sealed class ProductRegistration : IWebService
    {
        private static readonly TimeSpan kCheckIn = TimeSpan.FromDays(1);
        private static readonly TimeSpan kRemindLater = TimeSpan.FromDays(14);
        private readonly object iLock = new object();
        private readonly Dictionary<string, string[]> iProducts = new Dictionary<string, string[]>();
        private readonly Dictionary<string, DateTime> iRemindAfter = new Dictionary<string, DateTime>();
        private readonly HashSet<string> iRegistered = new HashSet<string>();

        public string Prefix => "registration";

        /// <summary>The serial numbers an install last posted (none when it never did).</summary>
        public string[] Products(string aInstallId)
        {
            lock (iLock)
            {
                return iProducts.TryGetValue(aInstallId, out string[] products) ? products : new string[0];
            }
        }

        public void Map(IEndpointRouteBuilder aRoutes)
        {
            aRoutes.MapPost("/api/product-registrations/", async (HttpRequest aRequest) =>
            {
                JsonNode query = await JsonNode.ParseAsync(aRequest.Body);
                string installId = (string)query["installId"] ?? "";
                string[] products = query["products"].AsArray().Select(p => (string)p["sn"]).ToArray();
                lock (iLock)
                {
                    iProducts[installId] = products;
                    DateTime now = DateTime.UtcNow;
                    iRemindAfter.TryGetValue(installId, out DateTime after);
                    bool ask = products.Any(p => !iRegistered.Contains(p)) && ((bool?)query["overrideIgnore"] == true || now >= after);
                    var result = new JsonObject
                    {
                        ["callback"] = ask ? $"{aRequest.Scheme}://{aRequest.Host}/{Prefix}/api/product-registrations/register?installId={Uri.EscapeDataString(installId)}" : "",
                        ["nextCheckin"] = (now < after ? after : now + kCheckIn).ToString("r"),
                    };
                    return Results.Content(result.ToJsonString(), "application/vnd.peldevio.api.product-registration-result+json");
                }
            });
            aRoutes.MapGet("/api/product-registrations/register", (string installId) =>
            {
                string boxes = string.Concat(Products(installId ?? "").Select(p =>
                    $"<label><input type=\"checkbox\" name=\"SerialNumbers\" value=\"{WebUtility.HtmlEncode(p)}\" checked>{WebUtility.HtmlEncode(p)}</label><br>"));
                return Results.Content($"<html><body><form method=\"post\">{boxes}<input type=\"submit\" value=\"Register\"></form></body></html>", "text/html");
            });
            aRoutes.MapPost("/api/product-registrations/register", async (HttpRequest aRequest) =>
            {
                IFormCollection form = await aRequest.ReadFormAsync();
                lock (iLock)
                {
                    if (form["MaybeLater"] == "True")
                    {
                        iRemindAfter[form["InstallId"].ToString()] = DateTime.UtcNow + kRemindLater;
                    }
                    else
                    {
                        iRegistered.UnionWith(form["SerialNumbers"]);
                    }
                }
                return Results.Content("<html><body>Thank you.</body></html>", "text/html");
            });
        }
    }
}
