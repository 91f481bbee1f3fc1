namespace CyreTro.Http {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Tcp;

	// Incapsulates the parsing of a request and creation of a process for interpreting the request.
	
	class HttpSessionProcessor {
		readonly ITcpStream iStream;
		readonly IHttpSessionHandler iHandler;
		readonly Dictionary<int, string> iReasonPhrases;
		readonly Action iCallback;
		readonly HttpRxParser iParser;
		IHttpTxHandler iResponse;

		public HttpSessionProcessor(ITcpStream aStream, IHttpSessionHandler aHandler, Dictionary<int, string> aReasonPhrases,
									Action aCallback) {
			iStream = aStream;
			iHandler = aHandler;
			iReasonPhrases = aReasonPhrases;
			iCallback = aCallback;
			
			iParser = new HttpRxParser(aStream);
			iParser.Read(HandleFirstRequest);
		}

		void HandleFirstRequest(IHttpRx aRequest) {
			if (aRequest == null) {
				iCallback();
			}
			else {
				ProcesssRequest(aRequest);
			}
		}

		void HandleRequest(IHttpRx aRequest) {
			if (aRequest == null) {
				// Close only after the last response has finished, so its output is not cut off.
				iResponse.Join(iCallback);
			}
			else {
				ProcesssRequest(aRequest);
			}
		}

		void ProcesssRequest(IHttpRx aRequest) {
			// HTTP/1.1 specification requires subsequent responses to occur in the same order as requests
			// are received.  This call ensures that we won't start writing data to aResponse until
			// a previous response (if any) has been completed.
			var response = new HttpTxHandler(iReasonPhrases, aRequest, iStream, iResponse);
			iResponse = response;

			// Check whether the client wants to close the stream.
			bool closeConnection = aRequest.Protocol == "HTTP/1.0"; // HTTP/1.0 doesn't support keep alive.
			string[] connections;
			if (!aRequest.Headers.TryGetValue("Connection", out connections)) {
				connections = null;
			}
			// Matched exactly after trimming, so "Close" or a list such as "keep-alive, close" is
			// not seen as a close request.
			bool connectionClose = connections != null && connections.Any(x => x.Trim() == "close");
			bool shouldClose = closeConnection || connectionClose;

			// The next request is read only after this body has been consumed, since both share
			// one TCP stream.
			aRequest.Join(() => {
				if (shouldClose) {
					HandleRequest(null);
				}
				else {
					// Prepare to deal with the next request sent to us.
					iParser.Read(HandleRequest);
				}
			});

			iHandler.Process(aRequest, response, iStream.CancellationToken, () => {
				// Request specified async close of resources.
				aRequest.Stream.Close();
				response.Stream.Close();
			});
		}
	}
}
