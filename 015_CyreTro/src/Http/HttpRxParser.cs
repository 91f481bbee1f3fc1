/*
 * Reads one request's header block from the TCP stream and turns it into an HttpRx, passing null
 * to the callback when no headers arrive or the request line is malformed.
 */
namespace CyreTro.Http {
	using Tcp;
	using System;
	using System.Linq;

	// Incapsulates reading the first line of data from an HTTP request and
	// extracts the method, path, protocol, query values and along with all request headers.
	
	class HttpRxParser {
		readonly ITcpStream iStream;
		Action<IHttpRx> iCallback;
		HttpRx iRequest;

		public HttpRxParser(ITcpStream aStream) {
			iStream = aStream;
		}

		public void Read(Action<IHttpRx> aCallback) {
			iCallback = aCallback;
			iStream.ReadHeaders(Headers);
		}

		void Headers(System.Collections.Generic.IEnumerable<string> aHeaders) {
			if (aHeaders == null) {
				iCallback(null);
			}
			else {
				var status = aHeaders.First();
				var statusparts = status.Split(' ');
				// The request line must split into exactly three space-separated parts: "GET
				// /a%20b?x=1 HTTP/1.1" gives path "/a b" and query "x=1", with the query left
				// escaped.
				if (statusparts.Length != 3) {
					iCallback(null);
					return;
				}
				var method = statusparts[0];
				var protocol = statusparts[2];
				string path, query;
				var querysplit = statusparts[1].Split(new[] { '?' }, 2);
				if (querysplit.Length == 2) {
					path = Uri.UnescapeDataString(querysplit[0]);
					query = querysplit[1];
				}
				else {
					path = Uri.UnescapeDataString(statusparts[1]);
					query = String.Empty;
				}
				iRequest = new HttpRx(method, path, query, protocol, iStream);

				foreach (var header in aHeaders.Skip(1)) {
					// Lines without a colon are skipped, and the value keeps any space after the
					// colon.
					var headerparts = header.Split(new[] { ':' }, 2);
					if (headerparts.Length == 2) {
						iRequest.AddHeader(headerparts[0], headerparts[1]);
					}
				}
				iRequest.Open();
				iCallback(iRequest);
			}
		}
	}
}
