/*
 * Fetches categories and channels from one REST endpoint, and reads or changes a user's favourite
 * channel list through a second endpoint. Each request runs under a token linked from the caller's
 * token and a client-wide source. Disposing the client therefore cancels calls in flight and makes
 * later calls start already cancelled. Favourite calls need credentials marked authenticated and
 * send the user id and session id as query values. Favourite channels are found by fetching the id
 * list, then every channel, and keeping the channels whose id is in that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.LorvoNor
{
    public class LorvoNorClient : IDisposable
    {
        private readonly LorvoNorCredentials iCredentials;
        /// <summary>
        /// Client-wide cancellation source, cancelled and then disposed in Dispose, so every
        /// request linked to it is cancelled.
        /// </summary>
        private readonly CancellationTokenSource iCancellationTokenSource;
        private readonly IRestApi iRestApi;
        /// <summary>
        /// Used only for favorites.php calls; Dispose disposes it along with the main endpoint, so
        /// this client owns both.
        /// </summary>
        private readonly IRestApi iRestApiFavourites;
        private readonly string iArtworkServer;

        public LorvoNorClient(LorvoNorCredentials aCredentials,
                            IRestApi aRestApi,
                            IRestApi aRestApiFavourites,
                            string aArtworkServer)
        {
            iCredentials = aCredentials;
            iCancellationTokenSource = new CancellationTokenSource();
            iRestApi = aRestApi;
            iRestApiFavourites = aRestApiFavourites;
            iArtworkServer = aArtworkServer;
        }

        public string ArtworkServer
        {
            get { return iArtworkServer; }
        }

        public LorvoNorCredentials Credentials
        {
            get { return iCredentials; }
        }

        /// <summary>
        /// Fetches the whole channels.json on each call and keeps only the groups whose Category
        /// equals aCategoryId; an id that matches no group gives an empty snapshot.
        /// </summary>
        public async Task<ISnapshot<IChannel>> GetChannels(string aCategoryId, CancellationToken aCancellationToken)
        {
            var request = RestRequest.Get()
                                     .WithUrl("channels.json");

            using (var tokenSource = CreateLinkedSourceForRequest(aCancellationToken))
            {
                var token = tokenSource.Token;

                var response = await iRestApi.Execute<ChannelsResult>(request, token);

                // OfType skips null entries while casting, and channels from several matching
                // groups are merged and then sorted together by Title.
                var channels = response.Data.Where(r => r.Category == aCategoryId)
                    .SelectMany(r => r.Channels).OfType<IChannel>().OrderBy(c => c.Title);

                return new ListSnapshot<IChannel>(channels.ToList());
            }
        }

        public async Task<ISnapshot<ICategory>> GetCategories(CancellationToken aCancellationToken)
        {
            var request = RestRequest.Get()
                                     .WithUrl("categories.json");

            using (var tokenSource = CreateLinkedSourceForRequest(aCancellationToken))
            {
                var response = await iRestApi.Execute<CategoriesResult>(request, tokenSource.Token);

                // Categories from all groups are flattened into one list ordered by Name, and a
                // category listed in two groups appears twice.
                var categories = response.Data.SelectMany(r => r.Categories).OfType<ICategory>().OrderBy(c => c.Name);
                return new ListSnapshot<ICategory>(categories.ToList());
            }
        }

        public async Task<ISnapshot<IChannel>> GetFavouriteChannels(CancellationToken aCancellationToken)
        {
            using (var tokenSource = CreateLinkedSourceForRequest(aCancellationToken))
            {
                // Both requests share one linked token, so a cancel stops whichever request is
                // running; the requests run one after the other, not in parallel.
                var favs = await GetFavourites(tokenSource.Token);

                var channels = await GetAllChannels(tokenSource.Token);

                // Each channel's id is looked up in the favourite list, and favourite ids that
                // match no channel are dropped. For example, favourites a and c with channels a, b
                // and c give a and c in Title order.
                var favChannels = channels.Where(c => favs.Contains(c.Id));

                return new ListSnapshot<IChannel>(favChannels.ToList());
            }
        }

        /// <summary>
        /// Unlike GetChannels, this keeps every group, so a channel listed in two groups is
        /// returned twice; the sorted sequence is deferred and is enumerated by the caller.
        /// </summary>
        private async Task<IEnumerable<IChannel>> GetAllChannels(CancellationToken aCancellationToken)
        {
            var request = RestRequest.Get()
                                        .WithUrl("channels.json");

            using (var tokenSource = CreateLinkedSourceForRequest(aCancellationToken))
            {
                var response = await iRestApi.Execute<ChannelsResult>(request, tokenSource.Token);

                var channels = response.Data.SelectMany(r => r.Channels).OfType<IChannel>().OrderBy(c => c.Title);
                return channels;
            }
        }

        public async Task<IEnumerable<string>> GetFavourites(CancellationToken aCancellationToken)
        {
            // Checked before any request is built, so an unauthenticated client throws instead of
            // calling the endpoint.
            if (!iCredentials.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            var request = RestRequest.Get()
                                     .WithUrl("favorites.php")
                                     .AddQueryString("action", "list")
                                     .AddQueryString("login", Credentials.UserId)
                                     .AddQueryString("token", Credentials.SessionId);

            using (var tokenSource = CreateLinkedSourceForRequest(aCancellationToken))
            {
                var response = await iRestApiFavourites.Execute<List<string>>(request, tokenSource.Token);

                return response.Data;
            }
        }

        public async Task<bool> AddUserFavouriteChannel(string aChannelId, CancellationToken aCancellationToken)
        {
            if (!iCredentials.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            var request = RestRequest.Get()
                                     .WithUrl("favorites.php")
                                     .AddQueryString("action", "add")
                                     .AddQueryString("id", aChannelId)
                                     .AddQueryString("login", Credentials.UserId)
                                     .AddQueryString("token", Credentials.SessionId);

            using (var tokenSource = CreateLinkedSourceForRequest(aCancellationToken))
            {
                // The untyped Execute is used because only WasSuccess is read from the result.
                var result = await iRestApiFavourites.Execute(request, tokenSource.Token);

                return result.WasSuccess;
            }
        }

        public async Task<bool> DeleteUserFavouriteChannel(string aChannelId, CancellationToken aCancellationToken)
        {
            if (!iCredentials.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            var request = RestRequest.Get()
                                     .WithUrl("favorites.php")
                                     .AddQueryString("action", "remove")
                                     .AddQueryString("id", aChannelId)
                                     .AddQueryString("login", Credentials.UserId)
                                     .AddQueryString("token", Credentials.SessionId);

            using (var tokenSource = CreateLinkedSourceForRequest(aCancellationToken))
            {
                // Same flow as adding, with action set to remove.
                var result = await iRestApiFavourites.Execute(request, tokenSource.Token);

                return result.WasSuccess;
            }
        }

        /// <summary>
        /// Links the caller's token to the client-wide token. After Dispose, reading Token on the
        /// disposed source would throw, so a fresh pre-cancelled token is linked instead and the
        /// request starts cancelled. Each caller disposes the returned source with a using block.
        /// </summary>
        private CancellationTokenSource CreateLinkedSourceForRequest(CancellationToken providedToken)
        {
            var cancellationToken = iCancellationTokenSource.IsCancellationRequested
                ? new CancellationToken(true)
                : iCancellationTokenSource.Token;

            return CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, providedToken);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cancel runs before the source is disposed so that requests still running see the
        /// cancellation.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                iCancellationTokenSource.Cancel();
                iCancellationTokenSource.Dispose();
                iRestApi.Dispose();
                iRestApiFavourites.Dispose();
            }
        }
    }

    /// <summary>
    /// Thrown by the three favourite methods when the credentials are not marked authenticated.
    /// </summary>
    public class UnauthenticatedSessionException : Exception
    {    

    }
}
