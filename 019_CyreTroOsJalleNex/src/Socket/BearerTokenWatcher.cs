/*
 * Forwards bearer token changes from the authentication status to a callback, skipping status
 * updates whose token equals the last one seen; disposing stops the underlying status watcher.
 */
using System;
using CyreTro.Os.App;
using CyreTro.Os.JalleNex.Authentication;

namespace CyreTro.Os.JalleNex.Socket
{
    internal class BearerTokenWatcher : IDisposable
    {
        private readonly IDisposable statusWatcher;
        private IAuthenticationStatus currentStatus;

        public BearerTokenWatcher(
            IJalleNexAuthentication jalleNexAuthentication, 
            Action<string> tokenUpdated)
        {
            this.statusWatcher = jalleNexAuthentication.Status.CreateWatcher(status =>
            {
                // The first status always reaches the callback, even with a null or empty token,
                // because nothing has been recorded yet.
                if (currentStatus == null || currentStatus.BearerToken != status.BearerToken)
                {
                    tokenUpdated(status.BearerToken);
                }

                currentStatus = status;
            });
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                statusWatcher.Dispose();
            }
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
