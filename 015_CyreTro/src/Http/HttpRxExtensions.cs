/*
 * Adds a cancellable wait to WaitHandle: WaitAny returns 1 when the token fires first, which then
 * throws OperationCanceledException.
 */
namespace CyreTro.Http
{
	using System.Threading;

	static class HttpRxExtensions {
		public static void Wait(this WaitHandle aWaitHandle, CancellationToken aCancellationToken) {
			int index = WaitHandle.WaitAny(new[] { aWaitHandle, aCancellationToken.WaitHandle });
			if (index > 0) { // We've been cancelled.
				aCancellationToken.ThrowIfCancellationRequested();
			}
		}
	}
}
