using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

using meldaTo;

using CyreTro.MediaEndpoint.Support;

using Ralvivel.Objects;

namespace Ralvivel
{
    /// <summary>
    /// One Ralvivel service (e.g. "deezer") over a signed RalvivelRestApi. On construction it finds
    /// the service's endpoint (given, or through /v1/resources) and asks /v1/login for an access
    /// token: a token means LoggedIn, the login form means RequiredLogin, anything else
    /// RefreshFailed. An authentication error on any later call means RequiredLogin again.
    /// </summary>
    public sealed class RalvivelClient : IRalvivelClient
    {
        private const string kResourcesUrl = "v1/resources";
        private const string kLoginUrl = "v1/login";

        private readonly RalvivelRestApi api;
        private readonly ILog log;
        private readonly BehaviorSubject<ERalvivelServiceState> state = new BehaviorSubject<ERalvivelServiceState>(ERalvivelServiceState.Unknown);
        private readonly BehaviorSubject<string> username = new BehaviorSubject<string>(null);
        private readonly CancellationTokenSource disposed = new CancellationTokenSource();
        private readonly Task initialised;

        /// <summary>
        /// The last root listing, where the search and logout endpoints are found.
        /// </summary>
        private IReadOnlyList<IRalvivelObject> root;

        public RalvivelClient(string serviceId, RalvivelRestApi api, ILog log)
            : this(serviceId, null, api, log)
        {
        }

        /// <summary>
        /// serviceEndpoint is the service's path under /v1/ (e.g. "ralvivel/radios"); null finds it
        /// through /v1/resources.
        /// </summary>
        public RalvivelClient(string serviceId, string serviceEndpoint, RalvivelRestApi api, ILog log)
        {
            this.api = api;
            this.log = log;
            ServiceId = serviceId;
            ServiceEndpoint = serviceEndpoint == null ? null : "v1/" + serviceEndpoint;
            initialised = Refresh();
        }

        public string DeviceId => api.Device.DeviceId;
        public string ServiceId { get; }
        public string ServiceEndpoint { get; private set; }
        public IObservable<string> CurrentUsername => username;
        public IObservable<ERalvivelServiceState> State => state;

        private async Task Refresh()
        {
            state.OnNext(ERalvivelServiceState.Refreshing);
            try
            {
                if (ServiceEndpoint == null)
                {
                    var resources = (await Get(kResourcesUrl, disposed.Token)).AsListing().Content.Entries;
                    ServiceEndpoint = resources.First(x => x.ServiceId == ServiceId).AsDirectory().Url;
                }
                OnLoginReply(await Get(LoginRequest(), disposed.Token), false);
            }
            catch (Exception e)
            {
                Fail("Refresh", e);
            }
        }

        public async Task<IReadOnlyList<IRalvivelObject>> GetRootBrowseTree(CancellationToken cancellationToken)
        {
            await initialised;
            var reply = await Get(ServiceEndpoint, cancellationToken);
            if (!reply.IsRootListing())
                throw new Exception($"{ServiceId}: expected the root listing, got {reply.Type} {reply.ItemId}");

            return root = reply.AsListing().Content.Entries;
        }

        public Task<IRalvivelObject> GetObject(string itemUrl, CancellationToken cancellationToken) => Get(itemUrl, cancellationToken);

        public Task<IRalvivelObject> GetContainerContents(string containerUrl, CancellationToken cancellationToken) => Get(containerUrl, cancellationToken);

        public Task<IRalvivelObject> SearchAlbums(string query, CancellationToken cancellationToken) => Search(query, "album", cancellationToken);
        public Task<IRalvivelObject> SearchArtists(string query, CancellationToken cancellationToken) => Search(query, "artist", cancellationToken);
        public Task<IRalvivelObject> SearchPlaylists(string query, CancellationToken cancellationToken) => Search(query, "playlist", cancellationToken);
        public Task<IRalvivelObject> SearchTracks(string query, CancellationToken cancellationToken) => Search(query, "track", cancellationToken);
        public Task<IRalvivelObject> SearchRadio(string query, CancellationToken cancellationToken) => Search(query, "radio", cancellationToken);

        /// <summary>
        /// The search endpoint comes from the root listing; type keeps one kind of item.
        /// </summary>
        private async Task<IRalvivelObject> Search(string query, string type, CancellationToken cancellationToken)
        {
            var search = (root ?? await GetRootBrowseTree(cancellationToken)).First(x => x.IsSearchEndpoint()).AsDirectory();
            return await Get(RestRequest.Get().WithUrl(search.Url).AddQueryString("q", query).AddQueryString("type", type), cancellationToken);
        }

        /// <summary>
        /// Anything but an error reply counts as done.
        /// </summary>
        public async Task<bool> MakeFavouriteRequest(string favouriteUrl, CancellationToken cancellationToken) =>
            !(await Get(favouriteUrl, cancellationToken)).Is(ERalvivelObjectType.Error);

        public Task<IRalvivelObject> MakePlaylistRequest(string playlistUrl, CancellationToken cancellationToken) => Get(playlistUrl, cancellationToken);

        /// <summary>
        /// Fills the login form (text fields take the username, password fields the password,
        /// others keep their value) and posts it to its submit button.
        /// </summary>
        public async Task<bool> Login(string username, string password)
        {
            await initialised;
            state.OnNext(ERalvivelServiceState.Refreshing);
            try
            {
                var reply = await Get(LoginRequest(), disposed.Token);
                if (reply.IsLoginForm())
                {
                    var form = reply.AsForm();
                    var request = RestRequest.Post().WithUrl(form.FormButtons.FirstOrDefault(x => x.Type == EFormButtonType.Submit)?.Url ?? form.PostUrl);
                    foreach (var field in form.FormFields)
                    {
                        request.AddToRequestBody(field.ParameterId,
                            field.Type == EFormFieldType.Password ? password : field.Type == EFormFieldType.Text ? username : field.PrefillValue ?? string.Empty);
                    }
                    reply = await api.Execute(request, disposed.Token);
                }
                var loggedIn = OnLoginReply(reply, true);
                this.username.OnNext(loggedIn ? username : null);
                return loggedIn;
            }
            catch (Exception e)
            {
                Fail("Login", e);
                return false;
            }
        }

        /// <summary>
        /// Calls the logout endpoint of the root listing, then forgets the token.
        /// </summary>
        public async Task Logout()
        {
            var logout = (await GetRootBrowseTree(disposed.Token)).First(x => x.IsLogoutEndpoint()).AsDirectory();
            await Get(logout.Url, disposed.Token);
            api.SetAccessToken(null);
            username.OnNext(null);
            state.OnNext(ERalvivelServiceState.RequiredLogin);
        }

        private IRestRequest LoginRequest() => RestRequest.Get().WithUrl(kLoginUrl).AddQueryString("service", ServiceId);

        /// <summary>
        /// A token logs in; a login form or an authentication error asks for a login, or says
        /// the details given were wrong.
        /// </summary>
        private bool OnLoginReply(IRalvivelObject reply, bool detailsGiven)
        {
            if (reply.Is(ERalvivelObjectType.AcccessToken))
            {
                api.SetAccessToken(reply.AsAccessToken());
                state.OnNext(ERalvivelServiceState.LoggedIn);
                return true;
            }

            state.OnNext(!(reply.IsLoginForm() || reply.IsAuthenticationError()) ? ERalvivelServiceState.RefreshFailed
                : detailsGiven ? ERalvivelServiceState.InvalidDetails : ERalvivelServiceState.RequiredLogin);
            return false;
        }

        private Task<IRalvivelObject> Get(string url, CancellationToken cancellationToken) => Get(RestRequest.Get().WithUrl(url), cancellationToken);

        private async Task<IRalvivelObject> Get(IRestRequest request, CancellationToken cancellationToken)
        {
            var reply = await api.Execute(request, cancellationToken);
            if (reply.IsAuthenticationError() && api.AccessToken != null)
            {
                api.SetAccessToken(null);
                state.OnNext(ERalvivelServiceState.RequiredLogin);
            }
            return reply;
        }

        private void Fail(string function, Exception e)
        {
            log.With($"RalvivelClient-{ServiceId}", function).Write("Failed to reach the service.", e);
            state.OnNext(ERalvivelServiceState.RefreshFailed);
        }

        public void Dispose()
        {
            disposed.Cancel();
        }
    }
}
