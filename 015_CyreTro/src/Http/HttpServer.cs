/*
 * Accepts HTTP connections through a TcpServer and hands each connection to a new
 * HttpSessionProcessor, which parses requests and passes them to the IHttpSessionHandler. Suspend,
 * Resume, Port, Address and diagnostics are forwarded to the TcpServer, and Dispose disposes it.
 * The status-code to reason-phrase table is built once here and passed to every session processor.
 */
namespace CyreTro.Http {
	using Tcp;
	using System;
	using System.Collections.Generic;
	using System.Net;

	class HttpServer : ITcpSessionHandler, IDisposable {
		readonly IHttpSessionHandler iHandler;
		readonly Dictionary<int, string> iReasonPhrases;
		readonly TcpServer iServer;

		/// <summary>
		/// The reason-phrase table is filled before this object is handed to the TcpServer as its
		/// session handler. aAddress must not be null, as its ToString is called below.
		/// </summary>
		public HttpServer(IPAddress aAddress, uint aPort, uint aMaxConnections, IHttpSessionHandler aHandler) {
			iHandler = aHandler;
			// Reference http://en.wikipedia.org/wiki/List_of_HTTP_status_codes
			var reasonPhrases = new Dictionary<int, string>();
			reasonPhrases.Add(100, "Continue");
			reasonPhrases.Add(101, "Switching Protocols");
			reasonPhrases.Add(102, "Processing");
			reasonPhrases.Add(200, "OK");
			reasonPhrases.Add(201, "Created");
			reasonPhrases.Add(202, "Accepted");
			reasonPhrases.Add(203, "Non-Authoritative Information");
			reasonPhrases.Add(204, "No Content");
			reasonPhrases.Add(205, "Reset Content");
			reasonPhrases.Add(206, "Partial Content");
			reasonPhrases.Add(207, "Multi-Status");
			reasonPhrases.Add(208, "Already Reported");
			reasonPhrases.Add(226, "IM Used");
			reasonPhrases.Add(300, "Multiple Choices");
			reasonPhrases.Add(301, "Moved Permanently");
			reasonPhrases.Add(302, "Found");
			reasonPhrases.Add(303, "See Other");
			reasonPhrases.Add(304, "Not Modified");
			reasonPhrases.Add(305, "Use Proxy");
			reasonPhrases.Add(306, "Switch Proxy");
			reasonPhrases.Add(307, "Temporary Redirect");
			reasonPhrases.Add(308, "Permanent Redirect");
			reasonPhrases.Add(400, "Bad Request");
			reasonPhrases.Add(401, "Unauthorized");
			reasonPhrases.Add(402, "Payment Required");
			reasonPhrases.Add(403, "Forbidden");
			reasonPhrases.Add(404, "Not Found");
			reasonPhrases.Add(405, "Method Not Allowed");
			reasonPhrases.Add(406, "Not Acceptable");
			reasonPhrases.Add(407, "Proxy Authentication Required");
			reasonPhrases.Add(408, "Request Timeout");
			reasonPhrases.Add(409, "Conflict");
			reasonPhrases.Add(410, "Gone");
			reasonPhrases.Add(411, "Length Required");
			reasonPhrases.Add(412, "Precondition Failed");
			reasonPhrases.Add(413, "Request Entity Too Large");
			reasonPhrases.Add(414, "Request-URI Too Long");
			reasonPhrases.Add(415, "Unsupported Media Type");
			reasonPhrases.Add(416, "Requested Range Not Satisfiable");
			reasonPhrases.Add(417, "Expectation Failed");
			reasonPhrases.Add(418, "I'm a teapot");
			reasonPhrases.Add(420, "Enhance Your Calm");
			reasonPhrases.Add(422, "Unprocessable Entity");
			reasonPhrases.Add(423, "Locked");
			reasonPhrases.Add(424, "Method Failure");
			reasonPhrases.Add(425, "Unordered Collection");
			reasonPhrases.Add(426, "Upgrade Required");
			reasonPhrases.Add(428, "Precondition Required");
			reasonPhrases.Add(429, "Too Many Requests");
			reasonPhrases.Add(431, "Request Header Fields Too Large");
			reasonPhrases.Add(444, "No Response (Nginx)");
			reasonPhrases.Add(449, "Retry With");
			reasonPhrases.Add(450, "Blocked by Windows Parental Controls");
			reasonPhrases.Add(451, "Unavailable For Legal Reasons");
			reasonPhrases.Add(494, "Request Header Too Large");
			reasonPhrases.Add(495, "Cert Error");
			reasonPhrases.Add(496, "No Cert");
			reasonPhrases.Add(497, "HTTP to HTTPS");
			reasonPhrases.Add(499, "Client Closed Request");
			reasonPhrases.Add(500, "Internal Server Error");
			reasonPhrases.Add(501, "Not Implemented");
			reasonPhrases.Add(502, "Bad Gateway");
			reasonPhrases.Add(503, "Service Unavailable");
			reasonPhrases.Add(504, "Gateway Timeout");
			reasonPhrases.Add(505, "HTTP Version Not Supported");
			reasonPhrases.Add(506, "Variant Also Negotiates");
			reasonPhrases.Add(507, "Insufficient Storage");
			reasonPhrases.Add(508, "Loop Detected");
			reasonPhrases.Add(509, "Bandwidth Limit Exceeded");
			reasonPhrases.Add(510, "Not Extended");
			reasonPhrases.Add(511, "Network Authentication Required");
			reasonPhrases.Add(598, "Network read timeout error");
			reasonPhrases.Add(599, "Network connect timeout error");
			iReasonPhrases = reasonPhrases;
			iServer = new TcpServer(aAddress.ToString(), aPort, aMaxConnections, this);
		}

        public IEnumerable<ITcpSessionDiagnostics> GetTcpDiagnostics() {
            return iServer.GetDiagnostics();
        }

        public void Suspend() {
			iServer.Suspend();
		}

		public void Resume() {
			iServer.Resume();
		}

		/// <summary>
		/// Reads the port from the TcpServer rather than the constructor argument, so a port of 0
		/// reports whatever the TcpServer holds.
		/// </summary>
		public uint Port {
			get {
				return iServer.Port;
			}
		}

		public string Address {
			get {
				return iServer.Address;
			}
		}

		/// <summary>
		/// Entry point of ITcpSessionHandler. The processor isn't stored: its constructor starts
		/// reading the first request and carries the session on through callbacks. aCallback is
		/// passed on for it to call when the session ends.
		/// </summary>
		public void Process(ITcpStream aStream, Action aCallback) {
		    new HttpSessionProcessor(aStream, iHandler, iReasonPhrases, aCallback);
		}

		/// <summary>
		/// Disposes the TcpServer only; sessions already running are not tracked here.
		/// </summary>
		public void Dispose() {
			iServer.Dispose();
		}
	}
}
