/*
 * Base for clients that call the service through a shared session and return paged results as
 * snapshots. GetSnapshot fetches the first page of 50 up front to learn the total. It then serves
 * later reads from that cached page or through Read, which issues a fresh request with the
 * caller's offset and limit. Every request runs under a token linked from the client-wide source
 * and the caller's token, so Dispose cancels everything in flight before it disposes the session.
 */
using CyreTro.MediaEndpoint.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
namespace CyreTro.Qobuz
{
    public abstract class QobuzClient : IDisposable
    {
        public const string kQobuzCodec = "qobuz.com";

        protected readonly QobuzSession iQobuzSession;
        protected readonly QobuzRequestFactory requestFactory;

        /// <summary>
        /// Client-wide cancellation source. It is cancelled and disposed in Dispose and is linked
        /// into every request's token.
        /// </summary>
        readonly CancellationTokenSource iCancellationTokenSource;

        public QobuzClient(QobuzSession aQobuzSession)
        {
            iQobuzSession = aQobuzSession;
            requestFactory = new QobuzRequestFactory();
            iCancellationTokenSource = new CancellationTokenSource();
        }

        public bool IsAuthenticated
        {
            get
            {
                return iQobuzSession.IsAuthenticated;
            }
        }

        internal CancellationToken CancellationToken
        {
            get
            {
                return iCancellationTokenSource.Token;
            }
        }

        /// <summary>
        /// aRequestFn must build a new request on each call, because both the first fetch and every
        /// later Read add their own limit and offset to it.
        /// </summary>
        protected Task<ISnapshot<TDest>> GetSnapshot<TResponse, TSource, TDest>(Func<IRestRequest> aRequestFn, Func<TResponse, DeserializableFragment<TSource>> aPropertyAccessor, CancellationToken aCancellationToken) where TResponse : class, new() where TSource : TDest
        {
            IRestRequest request = aRequestFn();
            request.AddQueryString("limit", (uint)50);
            request.AddQueryString("offset", (uint)0);

            return ExecuteRequest<TResponse>(request, aCancellationToken).ContinueWith<ISnapshot<TDest>>(task =>
            {
                // Rethrowing the AggregateException makes the returned task fault instead of
                // yielding a snapshot.
                if (task.IsFaulted)
                {
                    throw task.Exception;
                }

                // The total comes only from the first response and is not refreshed by later
                // reads.
                return new Snapshot<TSource, TDest>(
                    aPropertyAccessor(task.Result.Data).Total,

                    (aIndex, aCount, aClientCancellationToken, aCallback, aErrorCallback, aModifiedCallback) =>
                    {
                        // A read of (0, 20) is served from the cached first page with no new
                        // request, and Take returns fewer items if the page holds fewer. A read of
                        // (0, 60) or (50, 20) falls through to Read.
                        if (aIndex == 0 && aCount <= 50)
                        {
                            var items = aPropertyAccessor(task.Result.Data).Items;
                            var itemsToReturn = items.Cast<TDest>().Take((int)aCount).ToList();
                            aCallback(new Fragment<TDest>(aIndex, itemsToReturn));
                        }
                        else
                        {
                            Read<TResponse, TSource, TDest>(aRequestFn, aIndex, aCount, aClientCancellationToken, aCallback, aErrorCallback, aModifiedCallback, aPropertyAccessor);
                        }
                    }
                );
            }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        /// <summary>
        /// Links the client and caller tokens, then disposes the linked source once the request
        /// task ends, whatever its outcome.
        /// </summary>
        protected Task<IRestResponse<T>> ExecuteRequest<T>(IRestRequest request, CancellationToken aCancellationToken) where T : new()
        {
            var tokenSource = CreateLinkedSourceForRequest(aCancellationToken);

            var task = iQobuzSession.Execute<T>(request, tokenSource.Token);

            task.ContinueWith(_ => tokenSource.Dispose());

            return task;
        }

        protected Task<IRestResponse> ExecuteRequest(IRestRequest request, CancellationToken aCancellationToken)
        {
            var tokenSource = CreateLinkedSourceForRequest(aCancellationToken);

            var task = iQobuzSession.Execute(request, tokenSource.Token);

            task.ContinueWith(_ => tokenSource.Dispose());

            return task;
        }

        /// <summary>
        /// Results go out through the callbacks only. The request uses aCount as its limit and
        /// aIndex as its offset, and the fragment is tagged with aIndex.
        /// </summary>
        void Read<TResponse, TSource, TDest>(Func<IRestRequest> aRequestFn, uint aIndex, uint aCount, CancellationToken aCancellationToken, Action<IFragment<TDest>> aCallback, Action<Exception> aErrorCallback, Action aModifiedCallback, Func<TResponse, DeserializableFragment<TSource>> aPropertyAccessor) where TResponse : class, new() where TSource : TDest
        {
            IRestRequest request = aRequestFn();
            request.AddQueryString("limit", aCount);
            request.AddQueryString("offset", aIndex);

            ExecuteRequest<TResponse>(request, aCancellationToken).ContinueWith(task =>
            {
                try
                {
                    // task.Result throws AggregateException when the request faulted; that case is
                    // caught below.
                    DeserializableFragment<TSource> response = aPropertyAccessor(task.Result.Data);

                    List<TDest> items = response.Items.Cast<TDest>().ToList();

                    aCallback(new Fragment<TDest>(aIndex, items));
                }
                catch (AggregateException a)
                {
                    // Handle marks every inner exception as handled, and the error callback
                    // receives the first inner exception.
                    a.Handle(e => true);
                    aErrorCallback(task.Exception.InnerException);
                }
                catch (Exception e)
                {
                    aErrorCallback(e);
                }
            }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        /// <summary>
        /// After Dispose the source is already cancelled and disposed, so reading its Token would
        /// throw. A pre-cancelled token is used instead, so new requests start cancelled.
        /// </summary>
        CancellationTokenSource CreateLinkedSourceForRequest(CancellationToken providedToken)
        {
            var iClientToken = iCancellationTokenSource.IsCancellationRequested
                                                                        ? new CancellationToken(true)
                                                                        : iCancellationTokenSource.Token;

            return CancellationTokenSource.CreateLinkedTokenSource(iClientToken, providedToken);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The order matters: pending requests are cancelled before the source is disposed, and
        /// then the session passed to the constructor is disposed too, so the client owns it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                iCancellationTokenSource.Cancel();
                iCancellationTokenSource.Dispose();
                iQobuzSession.Dispose();
            }
        }

        protected void CheckAuthentication()
        {
            // Throws UnauthenticatedSessionException when the session reports that it is not
            // authenticated.
            if (!iQobuzSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }
        }
    }

    public class UnauthenticatedSessionException : Exception
    {
        public UnauthenticatedSessionException() { }
    }
}
