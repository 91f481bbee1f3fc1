/*
 * Holds one parsed HTTP request. HttpRxParser passes in the request-line parts, adds header lines
 * through AddHeader and then calls Open, which wraps the TCP stream in a body stream sized by
 * Content-Length. The request is finished at its first Close, reached directly or through
 * StreamClose once the body stream is used up. That call runs every callback queued by Join, and a
 * Join after it runs its callback at once.
 */
namespace CyreTro.Http {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using Tcp;

	class HttpRx : IHttpRx, IHttpRxStream
	{
		readonly string iMethod;
		readonly string iPath;
		readonly string iQuery;
		readonly string iProtocol;
		readonly ITcpStream iStream;
		readonly Dictionary<string, List<string>> iHeaderList;
		readonly object iLock;
		readonly List<Action> iCallbacks;
		bool iClosed;
		Dictionary<string, string[]> iHeaders;
		Stream iAdapter;
		
		public HttpRx(String aMethod, String aPath, String aQuery, String aProtocol, ITcpStream aStream) {
			iMethod = aMethod;
			iPath = aPath;
			iQuery = aQuery;
			iProtocol = aProtocol;
			iStream = aStream;
			iHeaderList = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
			iLock = new object();
			iCallbacks = new List<Action>();
			iClosed = false;
		}

		public void Open() {
			int bytes = 0;
			List<string> contentLength;
			// A missing or unparsable Content-Length leaves bytes at 0, so the body stream closes
			// the request at once. A value of " 12" (the parser keeps the space after the colon)
			// still parses to 12, and among duplicates the first is used.
			if (iHeaderList.TryGetValue("Content-Length", out contentLength)) {
				if (contentLength.Any()) {
					int.TryParse(contentLength.First(), out bytes);
				}
			}
			iAdapter = new HttpRxStreamAdapter(iStream, this, bytes);
		}

		public void AddHeader(string aHeader, string aValue) {
			List<string> values;
				if(!iHeaderList.TryGetValue(aHeader, out values )) {
				values = new List<string>();
				iHeaderList.Add(aHeader, values);
			}
			values.Add(aValue);
		}

		public void StreamClose() {
			Close();
		}

		public string Method
		{
			get { return iMethod; }
		}

		public string Path
		{
			get { return iPath; }
		}

		public string Query
		{
			get { return iQuery; }
		}

		public string Protocol
		{
			get { return iProtocol; }
		}

		public IDictionary<string, string[]> Headers
		{
			get
			{
				// Built on first read and cached, so AddHeader calls made after that don't show
				// here.
				if (iHeaders == null) {
					iHeaders = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
					foreach (var kvp in iHeaderList) {
						iHeaders.Add(kvp.Key, kvp.Value.ToArray());
					}
				}
				return iHeaders;
			}
		}

		public Stream Stream
		{
			get { return iAdapter; }
		}

		public void Write() {}

		public void Join(Action aCallback) {
			lock (iLock) {
				if (iClosed) {
					aCallback();
				}
				else {
					iCallbacks.Add(aCallback);
				}
			}
		}

		public void Close() {
			lock (iLock) {
				if (iClosed) {
					return;
				}
				iClosed = true;
            }

            foreach (var callback in iCallbacks) {
                callback();
            }
		}
	}
}
