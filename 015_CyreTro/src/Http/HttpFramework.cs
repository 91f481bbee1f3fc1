namespace CyreTro.Http {
	using System;
	using System.Collections.Generic;
	using System.Net;
	using System.Threading.Tasks;

	/// <summary>
	/// HTTP framework, to which applications can be added.
	/// </summary>
	public class HttpFramework : IHttpFramework, IDisposable {
		/// <summary>
		/// Invoked once per request with the OWIN environment dictionary; handed unchanged to the
		/// server factory on every restart.
		/// </summary>
		readonly Func<IDictionary<string, object>, Task> iRequestHandler;
		readonly uint iMaxConnections;
		uint iPort;
		IPAddress iAddress;
		string iHost;
		// Stops multiple attempts to restart server.
		bool iStarted;
		/// <summary>
		/// True from the moment a restart is queued until RestartServer finishes; while set,
		/// further changes only raise iRestartAgain.
		/// </summary>
		bool iRestarting;
		/// <summary>
		/// Records a port or address change made during a restart, so RestartServer loops once more
		/// instead of queuing a second continuation.
		/// </summary>
		bool iRestartAgain;
		/// <summary>
		/// Guards every field shared between callers and the restart task.
		/// </summary>
		readonly object iLock;
		IDisposable iServer;
		Action iSuspendAction;
		Action iResumeAction;
		Func<IEnumerable<CyreTro.Tcp.ITcpSessionDiagnostics>> iTcpDiagnosticsFunction;
		IDictionary<string, object> iProperties;
		/// <summary>
		/// Tail of a chain of continuations; each restart is appended, so restarts run one at a
		/// time and in request order.
		/// </summary>
		Task iRestartServer;
		// Continuation task which watches for port changes to restart the server 

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="aRequestHandler">Request handler to be added to framework.</param>
		/// <param name="aMaxConnections">Maximum number of concurrent connections to process.</param>
		/// <param name="aPort">Port on which to listen for connections. If this is 0, an arbitrary port is determined by the OS.</param>
		/// <param name="aAddress">IPV4 Address on which to listen for connections.</param>
		public HttpFramework(Func<IDictionary<string, object>, Task> aRequestHandler, uint aMaxConnections, uint aPort, string aAddress)
			: this(aRequestHandler, aMaxConnections, aPort, IPAddress.Parse(aAddress))
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="aRequestHandler">Request handler to be added to framework.</param>
		/// <param name="aMaxConnections">Maximum number of concurrent connections to process.</param>
		/// <param name="aPort">Port on which to listen for connections. If this is 0, an arbitrary port is determined by the OS.</param>
		/// <param name="aAddress">IP Address on which to listen for connections.</param>
		private HttpFramework(Func<IDictionary<string, object>, Task> aRequestHandler, uint aMaxConnections, uint aPort, IPAddress aAddress) {
			iRequestHandler = aRequestHandler;
			iMaxConnections = aMaxConnections;
			iAddress = aAddress;
			iPort = aPort;
			iSuspendAction = () => { };
			iResumeAction = () => { };
			iHost = GetHost(iAddress);
			iStarted = false;
			iRestarting = false;
			iRestartAgain = false;
			iLock = new object();
			// Set up task to restart the server if required.
			iRestartServer = Task.Factory.StartNew(() => { }); // This task does nothing, but is a dependency of the RestartServer task.
			// With port 0 the server is started once, synchronously, only so the OS picks a port
			// that Port and GetUri can report before Start; that server is then disposed and Start
			// will bind the same port number.
			if (iPort == 0) {
				iRestartServer = iRestartServer.ContinueWith(RestartServer);
				iRestartServer.Wait();
				iServer.Dispose();
				iServer = null;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="aRequestHandler">Request handler to be added to framework.</param>
		/// <param name="aMaxConnections">Maximum number of concurrent connections to process.</param>
		/// <param name="aPort">Port on which to listen for connections. If this is 0, an arbitrary port is determined by the OS.</param>
		public HttpFramework(Func<IDictionary<string, object>, Task> aRequestHandler, uint aMaxConnections, uint aPort)
			: this(aRequestHandler, aMaxConnections, aPort, IPAddress.Any)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="aRequestHandler">Request handler to be added to framework.</param>
		/// <param name="aMaxConnections">Maximum number of concurrent connections to process.</param>
		public HttpFramework(Func<IDictionary<string, object>, Task> aRequestHandler, uint aMaxConnections)
			: this(aRequestHandler, aMaxConnections, 0, IPAddress.Any)
		{
		}

		private static IPAddress GetIpAddress(string aValue) {
			IPAddress address = IPAddress.Any;
			if (!string.IsNullOrEmpty(aValue)) {
            	if (!IPAddress.TryParse(aValue, out address)) {
					address = IPAddress.Any;
				}
			}
			return address;
		}

		private static string GetHost(IPAddress aAddress) {
			if (aAddress != null) {
				if (aAddress == IPAddress.Any) {
					return "localhost";
				}
				else {
					return aAddress.ToString();
				}
			}
			return null;
		}

		/// <summary>
		/// Runs as a continuation on iRestartServer. Loops until no further change arrived during
		/// the restart, and exits early with iServer null once iAddress is null.
		/// </summary>
		private void RestartServer(Task aTask) {
			while (true) {
				if (iServer != null) {
					iServer.Dispose();
				}
				iProperties = new Dictionary<string, object>();
				// Set key used to specify address and port.
				List<IDictionary<string, object>> addresses = new List<IDictionary<string, object>>();
				Dictionary<string, object> address = new Dictionary<string, object>();
				lock (iLock) {
					if (iAddress == null) { // Framework has set address to null before disposal.
						iServer = null;
						return;
					}
					// An empty host listens on every address.
					address.Add("host", iAddress == IPAddress.Any ? "" : iAddress.ToString());
					address.Add("scheme", "http");
					address.Add("port", iPort.ToString());
					address.Add("path", "");
				}
				addresses.Add(address);
				iProperties.Add("host.Addresses", addresses);
				iProperties.Add("cyretro.MaxConnections", iMaxConnections);
				// The factory writes back into iProperties: the suspend, resume and diagnostics
				// hooks, and the port it actually bound in the address dictionary.
				iServer = Owin.ServerFactory.Create(iRequestHandler, iProperties);
				lock (iLock) {
					// Handle OwinObserver Suspend/Resume
					if (iProperties.ContainsKey("cyretro.SuspendAction")) {
						// A value of another type yields null here, and Suspend or Resume would
						// then throw when invoking it.
						iSuspendAction = iProperties["cyretro.SuspendAction"] as Action;
					}
					else {
						iSuspendAction = () => { };
					}
					if (iProperties.ContainsKey("cyretro.ResumeAction")) {
						iResumeAction = iProperties["cyretro.ResumeAction"] as Action;
					}
					else {
						iResumeAction = () => { };
					}
					// Pick up the server's TCP diagnostics function, if provided.
					if (iProperties.ContainsKey("cyretro.TcpDiagnosticsFunction")) {
						iTcpDiagnosticsFunction = iProperties["cyretro.TcpDiagnosticsFunction"] as Func<IEnumerable<CyreTro.Tcp.ITcpSessionDiagnostics>>;
					}
					else {
						iTcpDiagnosticsFunction = null;
					}
					// Reset the port if we passed a port of 0 to let the OS pick the port.
					// In this case the server will start on a random port and tell us which port it's on.
                	if (iPort == 0) {
						iPort = uint.Parse(address["port"] as string);
					}
					// Check whether we've been asked to restart again while restarting.
					if (!iRestartAgain) {
						iRestarting = false;
						return;
					}
					iRestartAgain = false;
				}
			}
		}

		/// <summary>
        /// Get diagnostics for the current TCP sessions.
        /// </summary>
        /// <returns>An enumeration of ITcpSessionDiagnostics objects representing current active connections.</returns>
		public IEnumerable<CyreTro.Tcp.ITcpSessionDiagnostics> GetTcpDiagnostics() {
			// Copied under the lock and called outside it, so a diagnostics call cannot block
			// restarts.
			Func<IEnumerable<CyreTro.Tcp.ITcpSessionDiagnostics>> function;
			lock (iLock) {
				function = iTcpDiagnosticsFunction;
			}
			if (function != null) {
				return function();
			}
			return System.Linq.Enumerable.Empty<CyreTro.Tcp.ITcpSessionDiagnostics>();
		}

		/// <summary>
        /// Suspend the server, if started.
        /// </summary>
		public void Suspend() {
			bool started;
			Action action;
			// The action is copied under the lock and invoked outside it, so a suspend that is
			// slow does not hold up other callers.
			lock (iLock) {
				started = iStarted;
				action = iSuspendAction;
			}
			if (started) {
				action();
			}
		}

		/// <summary>
		/// Resume the server, if started.
		/// </summary>
		public void Resume() {		
			bool started;
			Action action;
			lock (iLock) {
				started = iStarted;
				action = iResumeAction;
			}
			if (started) {
				action();
				// Reads the address dictionary that the server updates in place, as resuming may
				// rebind to a different port.
				uint newPort = uint.Parse((iProperties["host.Addresses"] as List<IDictionary<string, object>>)[0]["port"] as string);
				lock(iLock) {
					// The port can change after server suspend/resume.
					iPort = newPort;
				}
			}
		}

		/// <summary>
		/// Start framework process.
		/// </summary>
		public void Start() {
			lock (iLock) {
				if (iStarted) {
					return;
				}
				// Marks a restart as in progress so Port and Address changes made before it
				// completes are folded into it through iRestartAgain.
				iRestarting = true; // Don't attempt further restarts.
				iRestartServer = iRestartServer.ContinueWith(RestartServer);
				iStarted = true;
			}
		}

		/// <summary>
		/// Port on which to listen for connections. Change this property to restart listening on new port.
		/// </summary>
		public uint Port {
			get {
				lock (iLock) {
					// A zero port means the OS-picked port is not known yet; waiting for the
					// restart chain fills it in.
					if (iPort == 0) {
						iRestartServer.Wait();
					}
					return iPort;
				}
			}
			set {
				lock (iLock) {
					// Zero is ignored once set, so an OS-picked port cannot be requested again
					// through this setter.
					if (value == 0) {
						return;
					}
					if (iPort == value) {
						return;
					}
					iPort = value;
					if (!iStarted) {
						return;
					}
					if (iRestarting) {
						// Wait for the server to restart completely before attempting restart.
						iRestartAgain = true;
						return;
					}
					iRestarting = true;
					iRestartServer = iRestartServer.ContinueWith(RestartServer);
				}
			}
		}

		/// <summary>
		/// Address on which to listen for connections. Change this property to restart listening on the new address.
		/// </summary>
		public string Address {
			get {
				lock (iLock) {
					return iAddress != null && iAddress != IPAddress.Any ? iAddress.ToString() : null;
				}
			}
			set {
				lock (iLock) {
					// Null, empty or unparsable text maps to IPAddress.Any, which the getter
					// reports as null.
					IPAddress address = GetIpAddress(value);
					// Compares references, so an equal address parsed from a new string still
					// triggers a restart.
					if (iAddress == address) {
						return;
					}
					iAddress = address;
					iHost = GetHost(address);
					if (!iStarted) {
						return;
					}
					if (iRestarting) {
						// Wait for the server to restart completely before attempting restart.
						iRestartAgain = true;
						return;
					}	
					iRestarting = true;
					iRestartServer = iRestartServer.ContinueWith(RestartServer);
				}
			}
		}

        /// <summary>
        /// Get the resource address on the server with URI path as below. URI will be of the form http://address:port/path.
        /// </summary>
        /// <param name="aPath">Iterator specifying URI path to the requested resource.</param>
        /// <returns>String specifying URI path on the server.</returns>
		public string GetUri(IEnumerable<string> aPath) {
			lock (iLock) {
				if (iAddress == null) {
					return null;
				}
				if (iPort == 0) {
					iRestartServer.Wait();
				}
				// Path segments are joined with "/" unescaped; with no segments the URI ends in a
				// bare "/".
				return string.Format("http://{0}:{1}/{2}", iHost, iPort, string.Join("/", aPath));
			}
		}

        /// <summary>
        /// Method to satisfy IDisposable interface.
        /// </summary>
		public void Dispose() {
			lock (iLock) {
				if (iServer != null) {
					iServer.Dispose();
					iServer = null;
				}
			}
		}
	}
}
