// Stand-in for the maker's cloud account service (sign-in accounts, their linked devices and the account's socket sessions).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace WebServices
{
    /// <summary>
    /// Every call carries "Authorization: Bearer token" for a token SignIn issued (401 otherwise).
    /// GET /cloud/devices lists the account's devices; DELETE /cloud/devices/ds/{serialNumber}
    /// unlinks one. POST /cloud/ws/sessions makes a socket session and answers its links ("connect"
    /// /ws/connect/{id}, "self" /ws/sessions/{id}); PUT on "self" renews it; the websocket at
    /// "connect" says hello and then tells of devices linked to or unlinked from the account.
    /// </summary>
    public sealed class CloudAccount : IWebService
    {
        private readonly object iLock = new object();
        private readonly Dictionary<string, string> iTokens = new Dictionary<string, string>();
        private readonly Dictionary<string, List<JsonObject>> iDevices = new Dictionary<string, List<JsonObject>>();
        private readonly Dictionary<string, string> iSessions = new Dictionary<string, string>();
        private readonly List<(string Account, WebSocket Socket)> iSockets = new List<(string, WebSocket)>();

        public string Prefix => "cloud";

        /// <summary>A new bearer token for the account.</summary>
        public string SignIn(string aAccount)
        {
            string token = Guid.NewGuid().ToString("N");
            lock (iLock)
            {
                iTokens[token] = aAccount;
            }
            return token;
        }

        /// <summary>Links a device to the account, and tells the account's sockets.</summary>
        public void AddDevice(string aAccount, string aSerialNumber, string aName, string aModel)
        {
            var device = new JsonObject
            {
                ["id"] = Guid.NewGuid().ToString("N"),
                ["serialNumber"] = aSerialNumber,
                ["name"] = aName,
                ["model"] = aModel,
                ["deviceCapabilities"] = new JsonObject { ["deviceType"] = "ds" },
            };
            lock (iLock)
            {
                Devices(aAccount).Add(device);
            }
            Tell(aAccount, "account/DEVICE_ASSOCIATED", device);
        }

        /// <summary>Drops every open websocket without a close handshake.</summary>
        public void DropSockets()
        {
            lock (iLock)
            {
                iSockets.ForEach(s => s.Socket.Abort());
            }
        }

        public void Map(IEndpointRouteBuilder aRoutes)
        {
            aRoutes.MapGet("/devices", (HttpRequest aRequest) =>
            {
                lock (iLock)
                {
                    return Account(aRequest) is string account ? Results.Content(new JsonArray(Devices(account).Select(d => d.DeepClone()).ToArray()).ToJsonString(), "application/json") : Results.Unauthorized();
                }
            });
            aRoutes.MapDelete("/devices/ds/{serialNumber}", (HttpRequest aRequest, string serialNumber) =>
            {
                string account;
                JsonObject device;
                lock (iLock)
                {
                    if ((account = Account(aRequest)) == null)
                    {
                        return Results.Unauthorized();
                    }
                    device = Devices(account).FirstOrDefault(d => (string)d["serialNumber"] == serialNumber);
                    if (device == null)
                    {
                        return Results.NotFound();
                    }
                    Devices(account).Remove(device);
                }
                Tell(account, "account/DEVICE_DISASSOCIATED", device);
                return Results.NoContent();
            });
            aRoutes.MapPost("/ws/sessions", (HttpRequest aRequest) =>
            {
                lock (iLock)
                {
                    if (!(Account(aRequest) is string account))
                    {
                        return Results.Unauthorized();
                    }
                    string id = Guid.NewGuid().ToString("N");
                    iSessions[id] = account;
                    var links = new JsonArray(new JsonObject { ["rel"] = "connect", ["href"] = "/ws/connect/" + id }, new JsonObject { ["rel"] = "self", ["href"] = "/ws/sessions/" + id });
                    return Results.Content(new JsonObject { ["links"] = links }.ToJsonString(), "application/json");
                }
            });
            aRoutes.MapPut("/ws/sessions/{id}", (HttpRequest aRequest, string id) =>
            {
                lock (iLock)
                {
                    return Account(aRequest) == null ? Results.Unauthorized() : iSessions.ContainsKey(id) ? Results.Content("{}", "application/json") : Results.NotFound();
                }
            });
            aRoutes.MapGet("/ws/connect/{id}", async (HttpContext aContext, string id) =>
            {
                string account;
                lock (iLock)
                {
                    if (!iSessions.TryGetValue(id, out account) || !aContext.WebSockets.IsWebSocketRequest)
                    {
                        return Results.NotFound();
                    }
                }
                using (WebSocket socket = await aContext.WebSockets.AcceptWebSocketAsync())
                {
                    lock (iLock)
                    {
                        iSockets.Add((account, socket));
                    }
                    try
                    {
                        Send(socket, "JALLENEX_WEBSOCKET_HELLO", new JsonObject());
                        var buffer = new byte[1024];
                        while ((await socket.ReceiveAsync(buffer, CancellationToken.None)).MessageType != WebSocketMessageType.Close)
                        {
                        }
                        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                    }
                    catch (Exception)
                    {
                        // dropped
                    }
                    lock (iLock)
                    {
                        iSockets.RemoveAll(s => s.Socket == socket);
                    }
                }
                return Results.Empty;
            });
        }

        private string Account(HttpRequest aRequest)
        {
            string header = aRequest.Headers.Authorization;
            return header != null && header.StartsWith("Bearer ") && iTokens.TryGetValue(header.Substring(7), out string account) ? account : null;
        }

        private List<JsonObject> Devices(string aAccount)
        {
            if (!iDevices.TryGetValue(aAccount, out List<JsonObject> devices))
            {
                iDevices[aAccount] = devices = new List<JsonObject>();
            }
            return devices;
        }

        private void Tell(string aAccount, string aType, JsonObject aDevice)
        {
            var meta = new JsonObject { ["deviceId"] = (string)aDevice["id"], ["serialNumber"] = (string)aDevice["serialNumber"], ["name"] = (string)aDevice["name"], ["modelName"] = (string)aDevice["model"] };
            WebSocket[] sockets;
            lock (iLock)
            {
                sockets = iSockets.Where(s => s.Account == aAccount).Select(s => s.Socket).ToArray();
            }
            foreach (WebSocket socket in sockets)
            {
                Send(socket, aType, meta);
            }
        }

        /// <summary>One send at a time on a socket; a dropped socket is left to its handler.</summary>
        private static void Send(WebSocket aSocket, string aType, JsonObject aMeta)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(new JsonObject { ["type"] = aType, ["payload"] = new JsonObject(), ["meta"] = aMeta, ["error"] = false }.ToJsonString());
            lock (aSocket)
            {
                try
                {
                    aSocket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
