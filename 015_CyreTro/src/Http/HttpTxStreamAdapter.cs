/*
 * Exposes a response as a write-only Stream: Write, Flush and Close are forwarded to StreamWrite,
 * StreamFlush and StreamClose on the IHttpTxStream. Every other read, seek, length and async
 * member throws NotSupportedException.
 */
namespace CyreTro.Http
{
	using System;
	using System.IO;

	class HttpTxStreamAdapter : Stream {
		readonly IHttpTxStream iResponse;
		public HttpTxStreamAdapter(IHttpTxStream aResponse) {
			iResponse = aResponse;
		}
		/// <summary>
		/// Stream.Dispose calls Close, so disposing this stream, for example in a using block, also
		/// reaches StreamClose.
		/// </summary>
		public override void Close() {
			iResponse.StreamClose();
		}

		public override void Flush() {
			iResponse.StreamFlush();
		}

		public override long Seek(long aOffset, SeekOrigin aOrigin) {
			throw new NotSupportedException();
		}

		public override void SetLength(long aValue) {
			throw new NotSupportedException();
		}

		public override int Read(byte[] aBuffer, int aOffset, int aCount) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// Bytes pass straight through with no buffering here; any buffering is up to the
		/// IHttpTxStream.
		/// </summary>
		public override void Write(byte[] aBuffer, int aOffset, int aCount) {
			iResponse.StreamWrite(aBuffer, aOffset, aCount);
		}

		public override bool CanRead {
			get {
				return false;
			}
		}

		public override bool CanSeek {
			get {
				return false;
			}
		}

		public override bool CanWrite {
			get {
				return true;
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
