/*
 * Presents the request body as a read-only Stream that never reads past the byte count it was
 * given. When that count reaches zero, through Read or through draining in Flush, it calls
 * StreamClose on the request, which lets the session move on to the next request on the same
 * connection. Because Close, and so Dispose, drains unread bytes, the next request begins after
 * this body even if the handler never reads it.
 */
namespace CyreTro.Http {
	using System;
	using System.IO;
	using System.Threading;

	// Tcp doesn't allow us to read at a known length.

	class HttpRxStreamAdapter : Stream {
		readonly CyreTro.Tcp.ITcpStream iStream;
		readonly IHttpRxStream iRequest;
		int iBytes;

		public HttpRxStreamAdapter(CyreTro.Tcp.ITcpStream aStream, IHttpRxStream aRequest, int aBytes) {
			iStream = aStream;
			iRequest = aRequest;
			iBytes = aBytes;
			if (iBytes == 0) { // We've already got all the bytes, close the request object now.
				iRequest.StreamClose();
			}
		}

		public override void Close() {
			Flush();
		}

		public override void Flush() {
			if (iBytes > 0) {
				// Read stream incase caller hasn't.
				using (AutoResetEvent wait = new AutoResetEvent(false)) {
					byte[] buffer = new byte[4096];
					while (iBytes > 0) {
						// Reads up to 4096 bytes at a time and discards them; a zero-byte read
						// means the connection ended, so the loop stops.
						iStream.ReadAtMost((n) => {
							// We exit loop prematurely if socket is closed early.
							if (n == 0) {
								iBytes = 0;
							}
							else {
								iBytes -= n;
							}
							wait.Set();
						}, buffer, 0, 4096);
						try {
							wait.Wait(iStream.CancellationToken);
						}
						catch (OperationCanceledException)
						{
							// On cancellation the TCP stream is closed, and the code still waits
							// for the pending read callback, since that callback signals the event
							// this using block disposes.
							iStream.Close();
							wait.WaitOne();
						}
					}
				}
				iRequest.StreamClose();
			}
		}

		public override long Seek(long aOffset, SeekOrigin aOrigin) {
			throw new NotSupportedException();
		}

		public override void SetLength(long aValue) {
			throw new NotSupportedException();
		}

		public override int Read(byte[] aBuffer, int aOffset, int aCount) {
			int readCount = aCount;
			// Clamps the read to the remaining body: asking for 8192 bytes with 100 left reads at
			// most 100, and once nothing is left it returns 0 as end of stream.
			if (readCount > iBytes) {
				readCount = iBytes;
			}
			if (readCount > 0) {
				int count = 0;
				// Wrap Tcp read in ManualResetEvent as we don't want actions performed on this method to continue till read completes.
				using (ManualResetEvent done = new ManualResetEvent(false)) {
					iStream.ReadAtMost((n) => {
						count = n;
						done.Set();
					}, aBuffer, aOffset, readCount);
					try {
						done.Wait(iStream.CancellationToken);
					}
					catch (OperationCanceledException)
					{
						iStream.Close();
						done.WaitOne();
					}
				}
				iBytes -= count;
				if (iBytes == 0) {
					iRequest.StreamClose();
				}
				return count;
			}
			return 0;
		}

		public override void Write(byte[] aBuffer, int aOffset, int aCount) {
			throw new NotSupportedException();
		}

		public override bool CanRead {
			get {
				return true;
			}
		}

		public override bool CanSeek {
			get {
				return false;
			}
		}

		public override bool CanWrite {
			get {
				return false;
			}
		}

		public override IAsyncResult BeginRead(byte[] aBuffer, int aOffset, int aCount, AsyncCallback aCallback, object aState) {
			throw new NotSupportedException();
		}

		public override int EndRead(IAsyncResult aAsyncResult) {
			throw new NotSupportedException();
		}

		public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state) {
			throw new NotSupportedException();
		}

		public override void EndWrite(IAsyncResult aAsyncResult) {
			throw new NotSupportedException();
		}

		public override long Length {
			get {
				throw new NotSupportedException();
			}
		}

		public override long Position {
			get {
				throw new NotSupportedException();
			}
			set {
				throw new NotSupportedException();
			}
		}
    }
}
