/*
 * Hosts an OWIN application on one or more HTTP servers. Create builds an OwinServer, which reads
 * a connection limit and the listening addresses from the host properties and starts one
 * HttpServer per resolved address. It also publishes suspend, resume and diagnostics delegates
 * back into the same properties dictionary. For every request the servers call Process, which
 * wraps the request and response handler in an OwinEnvironment and invokes the application. The
 * completion callback is called when the application's task ends, or at once when the application
 * returns no task. Disposing the returned object disposes every server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

using CyreTro.Http;
using CyreTro.Tcp;

namespace CyreTro.Http.Owin
{
    public class ServerFactory
    {
        /// <summary>
        /// Configuration errors surface from this call as ApplicationException, and the properties
        /// dictionary and its address entries are modified in place.
        /// </summary>
        public static IDisposable Create(
            Func<IDictionary<string, object>, Task> aApp,
            IDictionary<string, object> aProperties)
        {
            return new OwinServer(aApp, aProperties);
        }
    }

    #region Private Classes

    /// <summary>
    /// Dictionary given to the application as the OWIN environment. It holds the request values
    /// plus the response handler's headers and body stream. Setting the status code, reason phrase
    /// or protocol through the indexer is forwarded to the response handler, so those keys act as
    /// live response settings.
    /// </summary>
    internal class OwinEnvironment : System.Collections.Generic.IDictionary<string, object>
    {
        private readonly IHttpRx iRequest;
        private readonly IHttpTxHandler iResponseHandler;
        private readonly CancellationToken iCancellationToken;
        private readonly Action iCallback;
        private readonly Dictionary<string, object> iEnvironment;

        public OwinEnvironment(IHttpRx aRequest, IHttpTxHandler aResponseHandler, CancellationToken aCancellationToken, Action aCallback)
        {
            iRequest = aRequest;
            iResponseHandler = aResponseHandler;
            iCancellationToken = aCancellationToken;
            iCallback = aCallback;

            iEnvironment = new Dictionary<string, object>();
            iEnvironment.Add("cyretro.Request", aRequest);
            iEnvironment.Add("cyretro.Response", aResponseHandler);
            iEnvironment.Add("owin.RequestMethod", aRequest.Method);
            iEnvironment.Add("owin.RequestPath", aRequest.Path);
            iEnvironment.Add("owin.RequestPathBase", string.Empty);
            iEnvironment.Add("owin.RequestQueryString", aRequest.Query);
            iEnvironment.Add("owin.RequestProtocol", aRequest.Protocol);
            iEnvironment.Add("owin.RequestHeaders", aRequest.Headers);
            iEnvironment.Add("owin.RequestBody", aRequest.Stream);
            iEnvironment.Add("owin.RequestScheme", "http");
            // These three entries are values copied from the handler at construction; they change
            // only when set through the indexer.
            iEnvironment.Add("owin.ResponseStatusCode", aResponseHandler.StatusCode);
            iEnvironment.Add("owin.ResponseReasonPhrase", aResponseHandler.ReasonPhrase);
            iEnvironment.Add("owin.ResponseProtocol", aResponseHandler.Protocol);
            // Headers and body are the handler's own objects, so changes made through them reach
            // the response without any forwarding.
            iEnvironment.Add("owin.ResponseHeaders", aResponseHandler.Headers);
            iEnvironment.Add("owin.ResponseBody", aResponseHandler.Stream);
            iEnvironment.Add("owin.CallCancelled", aCancellationToken);
            iEnvironment.Add("owin.Version", "1.0");
        }

        /// <summary>
        /// Changes the response handler only; the "owin.ResponseStatusCode" entry keeps its earlier
        /// value.
        /// </summary>
        public void SetStatusCode(int aValue)
        {
            iResponseHandler.StatusCode = aValue;
        }

        /// <summary>
        /// Unlike the indexer setter, Add stores the value without forwarding it to the response
        /// handler, and it throws on a duplicate key.
        /// </summary>
        public void Add(string aKey, object aValue)
        {
            iEnvironment.Add(aKey, aValue);
        }

        public bool ContainsKey(string aKey)
        {
            return iEnvironment.ContainsKey(aKey);
        }

        public ICollection<string> Keys
        {
            get { return iEnvironment.Keys; }
        }

        public bool Remove(string aKey)
        {
            return iEnvironment.Remove(aKey);
        }

        public bool TryGetValue(string aKey, out object aValue)
        {
            return iEnvironment.TryGetValue(aKey, out aValue);
        }

        public ICollection<object> Values
        {
            get { return iEnvironment.Values; }
        }

        public object this[string aKey]
        {
            get
            {
                return iEnvironment[aKey];
            }
            set
            {
                // The value is stored first and then mirrored. A status code must be a boxed int,
                // or the cast throws InvalidCastException after the store has happened. Reason
                // phrase and protocol values that are not strings are forwarded as null.
                iEnvironment[aKey] = value;
                switch (aKey)
                {
                    case "owin.ResponseStatusCode":
                        iResponseHandler.StatusCode = (int)value;
                        break;
                    case "owin.ResponseReasonPhrase":
                        iResponseHandler.ReasonPhrase = value as string;
                        break;
                    case "owin.ResponseProtocol":
                        iResponseHandler.Protocol = value as string;
                        break;
                }
            }
        }

        public void Add(KeyValuePair<string, object> aItem)
        {
            iEnvironment.Add(aItem.Key, aItem.Value);
        }

        public void Clear()
        {
            iEnvironment.Clear();
        }

        public bool Contains(KeyValuePair<string, object> aItem)
        {
            return iEnvironment.Contains(aItem);
        }

        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<string, object>>)iEnvironment).CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return iEnvironment.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Removes by key, whatever value is stored under it.
        /// </summary>
        public bool Remove(KeyValuePair<string, object> aItem)
        {
            return iEnvironment.Remove(aItem.Key);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return iEnvironment.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return iEnvironment.GetEnumerator();
        }
    }

    /// <summary>
    /// Owns the HTTP servers built from the host configuration and turns each request they deliver
    /// into a call to the OWIN application.
    /// </summary>
    internal class OwinServer : IHttpSessionHandler, IDisposable
    {
        /// <summary>
        /// Connection limit used when the properties hold no "cyretro.MaxConnections" value.
        /// </summary>
        private const uint kDefaultMaxConnections = 100;
        private readonly Func<IDictionary<string, object>, Task> iApp;
        private readonly IDictionary<string, object> iProperties;
        private readonly List<HttpServer> iServers;

        public OwinServer(
            Func<IDictionary<string, object>, Task> aApp,
            IDictionary<string, object> aProperties)
        {
            iApp = aApp;
            iProperties = aProperties;
            iServers = new List<HttpServer>();

            {
                // Owin specific properties

                uint maxConnections = kDefaultMaxConnections;
                object value;
                // The limit may be a uint or a positive int; an int of 0 or below, or a value of
                // any other type, throws ApplicationException.
                if (iProperties.TryGetValue("cyretro.MaxConnections", out value))
                {
                    if (value is uint)
                    {
                        maxConnections = (uint)value;
                    }
                    else if (value is int)
                    {
                        int intValue = (int)value;
                        if (intValue <= 0)
                        {
                            throw new ApplicationException("openhomw.MaxConnections property is out of range");
                        }
                        maxConnections = (uint)intValue;
                    }
                    else
                    {
                        throw new ApplicationException("cyretro.MaxConnections property invalid");
                    }
                }
                // Servers

                if (!iProperties.TryGetValue("host.Addresses", out value))
                {
                    throw new ApplicationException("host.Addresses property not set");
                }
                // Each address entry is a dictionary with string "host" and "port" values; the
                // loop below rewrites "port".
                IList<IDictionary<string, object>> addresses = value as IList<IDictionary<string, object>>;
                if (addresses == null)
                {
                    throw new ApplicationException("host.Addresses property invalid");
                }
                // Maps each address entry to the servers created for it, so ResumeAction can
                // republish the port per entry.
                Dictionary<IDictionary<string, object>, IList<HttpServer>> serverLookup = new Dictionary<IDictionary<string, object>, IList<HttpServer>>();
                foreach (var address in addresses)
                {
                    if (!address.TryGetValue("host", out value))
                    {
                        throw new ApplicationException("host property not set");
                    }
                    string host = value as string;
                    if (host == null)
                    {
                        throw new ApplicationException("host property invalid");
                    }
                    if (!address.TryGetValue("port", out value))
                    {
                        throw new ApplicationException("port property not set");
                    }
                    int port;
                    // The port must be given as a string: an int value becomes null through the
                    // as-cast and is rejected. The valid range is 0 to 65535, so "8080" passes and
                    // "70000" throws.
                    if (!Int32.TryParse(value as string, out port))
                    {
                        throw new ApplicationException("port property invalid");
                    }
                    if (port < 0 || port > ushort.MaxValue)
                    {
                        throw new ApplicationException("port property invalid");
                    }

                    var hostServers = new List<HttpServer>();
                    serverLookup[address] = hostServers;

                    // An empty host listens on IPAddress.Any. The port the server reports replaces
                    // the configured one in the entry, so a host reading the properties back sees
                    // the port actually in use.
                    if (host.Length == 0)
                    {
                        HttpServer server = new HttpServer(IPAddress.Any, (uint)port, maxConnections, this);
                        hostServers.Add(server);
                        iServers.Add(server);
                        port = (int)server.Port;
                        address["port"] = port.ToString();
                    }
                    else
                    {
                        // A named host is resolved through DNS, and only its IPv4 results are
                        // used. A name with no IPv4 result creates no servers for this entry and
                        // leaves its port unchanged.
                        IPAddress[] addressList = Dns.GetHostAddresses(host);
                        var ipv4Addresses = GetIpV4Addresses(addressList);

                        if (ipv4Addresses.Any())
                        {
                            var first = ipv4Addresses.First();
                            var server = new HttpServer(first, (uint)port, maxConnections, this);
                            hostServers.Add(server);
                            iServers.Add(server);
                            // The first address fixes the port, and every later address binds that
                            // same number. For example, a configured "0" becomes whatever the
                            // first server reports, and all later servers are given that value.
                            port = (int)server.Port;
                            address["port"] = port.ToString();
                            hostServers.Add(server);
                            foreach (IPAddress ipAddress in ipv4Addresses.Skip(1))
                            {
                                server = new HttpServer(ipAddress, (uint)port, maxConnections, this);
                                iServers.Add(server);
                                hostServers.Add(server);
                            }
                        }
                    }
                }

                // Suspend and resume act on every server at once. After resuming, each entry's
                // port is republished from its first server, while entries without servers keep
                // their value.
                iProperties["cyretro.SuspendAction"] = new Action(() =>
                {
                    foreach (HttpServer server in iServers)
                    {
                        server.Suspend();
                    }
                });
                iProperties["cyretro.ResumeAction"] = new Action(() =>
                {
                    foreach (HttpServer server in iServers)
                    {
                        server.Resume();
                    }
                    foreach (var address in addresses)
                    {
                        var servers = serverLookup[address];
                        if (servers.Count > 0)
                        {
                            address["port"] = serverLookup[address][0].Port.ToString();
                        }
                    }
                });
            }

            // Diagnostics are gathered lazily on each enumeration, walking the servers in creation
            // order.
            iProperties["cyretro.TcpDiagnosticsFunction"] = new
                    Func<IEnumerable<ITcpSessionDiagnostics>>(GetTcpDiagnostics);
        }


        private IEnumerable<ITcpSessionDiagnostics> GetTcpDiagnostics()
        {
            foreach (var server in iServers)
            {
                foreach (var entry in server.GetTcpDiagnostics())
                {
                    yield return entry;
                }
            }
        }

        private IEnumerable<System.Net.IPAddress> GetIpV4Addresses(IEnumerable<System.Net.IPAddress> aAddresses)
        {
            foreach (var address in aAddresses)
            {
                if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    yield return address;
                }
            }
        }

        #region IHttpSessionHandler Members
        /// <summary>
        /// Called by a server for each request, with the completion callback run once on either
        /// path. With a null task, the status becomes 404 and the callback runs immediately.
        /// Otherwise the callback runs after the task ends, whether it completed or faulted; a
        /// fault's stack trace is printed to the console instead of propagating.
        /// </summary>
        public void Process(IHttpRx aRequest, IHttpTxHandler aResponseHandler, CancellationToken aCancellationToken, Action aCallback)
        {
            OwinEnvironment environment = new OwinEnvironment(aRequest, aResponseHandler, aCancellationToken, aCallback);
            Task task = iApp(environment);

            if (task == null)
            {
                environment.SetStatusCode(404);
                aCallback();
            }
            else
            {
                task.ContinueWith(t =>
            {
                try
                {
                    // Wait rethrows a faulted or cancelled task's error as an exception; catching
                    // it here ensures the callback is still reached.
                    t.Wait();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.StackTrace);
                }
                aCallback();
            });
            }
        }
        #endregion // IHttpSessionHandler Members

        #region IDisposable Members

        /// <summary>
        /// Disposes every server in creation order.
        /// </summary>
        public void Dispose()
        {
            foreach (HttpServer server in iServers)
            {
                server.Dispose();
            }
        }

        #endregion // IDisposable Members
    }

    #endregion // Private Classes
}
