/*
 * Wraps a TuneInSession as a typed client for the service's Browse, Describe, Search, Preset and
 * Account endpoints. Each public method builds a RestRequest and sends it, mostly through
 * ExecuteRequest, which links the caller's token with the client's own cancellation source. A
 * continuation then turns the response into a snapshot, a described root or a success flag. The
 * snapshot builders share one pattern: a NotModified status hands back the snapshot the caller
 * passed in, and otherwise items are deserialized against this client and wrapped in a
 * ListSnapshot. Dispose cancels the token that every request here is given, then disposes the
 * session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.TuneIn
{
	public class TuneInClient : IDisposable
	{
		public const string kHomeBest = "kHomeBest";
		/// <summary>
		/// GetHomeSnapshot gives its appended "Trending on TuneIn" entry this Key, and
		/// BrowseWithKey matches items by Key or by Text.
		/// </summary>
		public const string kHomePopular = "kHomePopular";

		/// <summary>
		/// Owned by the client, since Dispose disposes it, so it should not be shared with anything
		/// that outlives this client.
		/// </summary>
		private readonly TuneInSession iTuneInSession;
		/// <summary>
		/// Created per client and linked into every request's token, so cancelling it in Dispose
		/// stops requests from all callers at once.
		/// </summary>
		private readonly CancellationTokenSource iCancellationTokenSource;
		private readonly TuneInSessionOptions iOptions;

		public const string kTuneInCodec = "tunein.com";

		public TuneInClient(TuneInSession aTuneInSession, TuneInSessionOptions aOptions)
		{
			iTuneInSession = aTuneInSession;
			iOptions = aOptions;
			iCancellationTokenSource = new CancellationTokenSource();
		}

		public bool IsAuthenticated => iTuneInSession.IsAuthenticated;
		internal CancellationToken CancellationToken => iCancellationTokenSource.Token;

		public string Username {
			get {
				return iTuneInSession.Username;
			}
			set {
				iTuneInSession.Username = value;
			}
		}

		/// <summary>
		/// Write-only; the client never reads the password back.
		/// </summary>
		public string Password {
			set {
				iTuneInSession.Password = value;
			}
		}

		/// <summary>
		/// uri is an absolute link from the service, which RelativeUrl reduces to a path under
		/// BaseUri. Results go through GetSnapshot, so Body items that have an Id but fail IsValid
		/// are dropped.
		/// </summary>
		public Task<ISnapshot<IBody>> BrowseIntoBody(string uri, CancellationToken cancellationToken) =>
			this.GetSnapshot<Body, IBody>(
				() => RestRequest.Get().WithUrl(RelativeUrl(uri)),
				aItem => (IBody)aItem,
				null,
				cancellationToken);

		/// <summary>
		/// Same request as BrowseIntoBody, but items are deserialized as Child, so GetSnapshot's
		/// IsValid filter, which runs only when the target type is IBody, does not apply.
		/// </summary>
		public Task<ISnapshot<IChild>> BrowseIntoChild(string uri, CancellationToken cancellationToken) =>
			this.GetSnapshot<Child, IChild>(
				() => RestRequest.Get().WithUrl(RelativeUrl(uri)),
				aItem => (IChild)aItem,
				null,
				cancellationToken);


		/// <summary>
		/// Fetches the outline at link and returns only the children of the first item whose Key or
		/// Text equals key; see GetSnapshotWithKey.
		/// </summary>
		public Task<ISnapshot<IChild>> BrowseWithKey(string link, string key, CancellationToken cancellationToken) =>
			GetSnapshotWithKey(aItem => (IChild)aItem, null, cancellationToken, link, key);
		
		public Task<IRadioRoot> DescribeRadio(string id, CancellationToken cancellationToken)
		{
			var request = RestRequest.Get()
				.WithUrl("Describe.ashx")
				.AddQueryString("id", id);
			// The request runs under the client's own token only, and the caller's token governs
			// just the continuation. With NotOnCanceled a cancelled request leaves the returned
			// task cancelled, and a faulted one makes aTask.Result rethrow, so the returned task
			// faults.
			return this.ExecuteRequest<RadioRoot>(request, CancellationToken)
				.ContinueWith(aTask =>
				{
					var ret = aTask.Result.Data;
					ret.Deserialize(this);
					return (IRadioRoot)ret;
				}, cancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
		}

		/// <summary>
		/// Same Describe.ashx request and flow as DescribeRadio; only the target type, ProgramRoot,
		/// differs.
		/// </summary>
		public Task<IProgramRoot> DescribeProgram(string id, CancellationToken cancellationToken)
		{
			var request = RestRequest.Get()
				.WithUrl("Describe.ashx")
				.AddQueryString("id", id);
			return this.ExecuteRequest<ProgramRoot>(request, CancellationToken)
				.ContinueWith(aTask =>
				{
					var ret = aTask.Result.Data;
					ret.Deserialize(this);
					return (IProgramRoot)ret;
				}, cancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
		}

		/// <summary>
		/// Browse.ashx with no id is handed to GetHomeSnapshot, which appends the Trending entry
		/// and applies no IsValid filter.
		/// </summary>
		public Task<ISnapshot<IBody>> BrowseHome(CancellationToken cancellationToken) =>
			GetHomeSnapshot(
				() => RestRequest.Get()
					.WithUrl("Browse.ashx"),
				aItem => (IBody)aItem,
				null,
				cancellationToken);

		/// <summary>
		/// Overload with no cached snapshot, so a NotModified reply resolves to null.
		/// </summary>
		public Task<ISnapshot<IBody>> BrowseById(string id, CancellationToken cancellationToken) =>
			BrowseById(id, null, cancellationToken);

		public Task<ISnapshot<IBody>> BrowseById(string id, ISnapshot<IBody> existingSnapshot, CancellationToken cancellationToken) =>
			this.GetSnapshot<Body, IBody>(
				() => RestRequest.Get()
					.WithUrl("Browse.ashx")
					.AddQueryString("id", id),
				aItem => (IBody)aItem,
				existingSnapshot,
				cancellationToken);

		/// <summary>
		/// Same as BrowseById with an extra filter value and no cached snapshot.
		/// </summary>
		public Task<ISnapshot<IBody>> BrowseByIdWithFilter(string id, string filter, CancellationToken cancellationToken) =>
			this.GetSnapshot<Body, IBody>(
				() => RestRequest.Get()
					.WithUrl("Browse.ashx")
					.AddQueryString("filter", filter)
					.AddQueryString("id", id),
				aItem => (IBody)aItem,
				null,
				cancellationToken);

		public Task<ISnapshot<ISchedule>> GetRadioSchedule(string stationId, CancellationToken cancellationToken) =>
			GetRadioSchedule(stationId, null, cancellationToken);

		/// <summary>
		/// Sends Browse.ashx with c=schedule and the station id; items are deserialized as Schedule
		/// and exposed through the cast as ISchedule.
		/// </summary>
		public Task<ISnapshot<ISchedule>> GetRadioSchedule(string stationId, ISnapshot<ISchedule> exisitingSnapshot, CancellationToken cancellationToken) =>
			this.GetSnapshot<Schedule, ISchedule>(
				() =>
					RestRequest.Get()
						.WithUrl("Browse.ashx")
						.AddQueryString("c", "schedule")
						.AddQueryString("id", stationId),
				aItem => (ISchedule)aItem,
				exisitingSnapshot,
				cancellationToken);
		
		public Task<ISnapshot<ITopic>> GetProgramTopics(string stationId, CancellationToken cancellationToken) =>
			GetProgramTopics(stationId, null, cancellationToken);

		/// <summary>
		/// Same shape as GetRadioSchedule, with c=topics and Topic items.
		/// </summary>
		public Task<ISnapshot<ITopic>> GetProgramTopics(string stationId, ISnapshot<ITopic> exisitingSnapshot, CancellationToken cancellationToken) =>
			this.GetSnapshot<Topic, ITopic>(
				() =>
					RestRequest.Get()
						.WithUrl("Browse.ashx")
						.AddQueryString("c", "topics")
						.AddQueryString("id", stationId),
				aItem => (ITopic)aItem,
				exisitingSnapshot,
				cancellationToken);
		
		public Task<ISnapshot<IBody>> SearchStations(string query, CancellationToken cancellationToken) =>
			SearchStations(query, null, cancellationToken);

		/// <summary>
		/// Results first pass GetSearchSnapshot's invalid-result filter. If the reply is grouped
		/// under headings, CleanSearchSnapshot then narrows it to the "stations" section.
		/// </summary>
		public Task<ISnapshot<IBody>> SearchStations(string query, ISnapshot<IBody> exisitingSnapshot, CancellationToken cancellationToken)
		{
			var snapshotTask = GetSearchSnapshot(
					() => RestRequest.Get()
						.WithUrl("Search.ashx")
						.AddQueryString("query", query)
						.AddQueryString("types", "station"),
					aItem => (IBody)aItem,
					exisitingSnapshot,
					cancellationToken);

			return CleanSearchSnapshot(snapshotTask, cancellationToken, "stations");
		}

		public Task<ISnapshot<IBody>> SearchShows(string query, CancellationToken cancellationToken) =>
			SearchShows(query, null, cancellationToken);

		/// <summary>
		/// Same as SearchStations, but CleanSearchSnapshot is asked for the "shows" section.
		/// </summary>
		public Task<ISnapshot<IBody>> SearchShows(string query, ISnapshot<IBody> exisitingSnapshot, CancellationToken cancellationToken)
		{
			var snapshotTask = GetSearchSnapshot(
					() => RestRequest.Get()
						.WithUrl("Search.ashx")
						.AddQueryString("query", query)
						.AddQueryString("types", "show"),
					aItem => (IBody)aItem,
					exisitingSnapshot,
					cancellationToken);
			return CleanSearchSnapshot(snapshotTask, cancellationToken, "shows");
		}

		public Task<ISnapshot<IBody>> SearchByArtist(string query, CancellationToken cancellationToken) =>
			SearchByArtist(query, null, cancellationToken);

		/// <summary>
		/// Unlike the other two searches, this result is not passed through CleanSearchSnapshot, so
		/// any section headings stay in the snapshot.
		/// </summary>
		public Task<ISnapshot<IBody>> SearchByArtist(string query, ISnapshot<IBody> exisitingSnapshot, CancellationToken cancellationToken) =>
			GetSearchSnapshot(
				() => RestRequest.Get()
					.WithUrl("Search.ashx")
					.AddQueryString("query", query)
					.AddQueryString("c", "artist")
					.AddQueryString("types", "station"),
				aItem => (IBody)aItem,
				exisitingSnapshot,
				cancellationToken);

		/// <summary>
		/// Posts the password to Account.ashx with c=auth under the client's token only. A faulted
		/// request yields false instead of throwing, because IsFaulted is checked before Result. A
		/// 200 in the response head yields true, and a cancelled request cancels the returned task.
		/// </summary>
		public Task<bool> VerifyCredentials(string password)
		{
			var request = RestRequest.Post()
				.WithUrl("Account.ashx")
				.AddQueryString("c", "auth")
				.AddQueryString("password", password);
			return iTuneInSession.Execute<Response>(request, CancellationToken)
				.ContinueWith(task => !task.IsFaulted && task.Result.Data.Head.Status == 200, CancellationToken, TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
		}

		public Task<ISnapshot<IFolder>> UserFolders(CancellationToken cancellationToken) =>
			UserFolders(null, cancellationToken);

		public Task<ISnapshot<IFolder>> UserFolders(ISnapshot<IFolder> existingSnapshot, CancellationToken cancellationToken) =>
			this.GetSnapshot<Folder, IFolder>(
				() => RestRequest.Get().WithUrl("Preset.ashx").AddQueryString("c", "listFolders"),
				folder => (IFolder)folder,
				existingSnapshot,
				cancellationToken);

		/// <summary>
		/// Folder.Empty is the no-folder marker; with it, AddUserPreset sends no folderId.
		/// </summary>
		public Task<bool> AddUserPreset(string id, CancellationToken cancellationToken) =>
			AddUserPreset(Folder.Empty, id, cancellationToken);

		public Task<bool> AddUserPreset(string folderId, string id, CancellationToken cancellationToken)
		{
			var request = RestRequest.Get().WithUrl("Preset.ashx").AddQueryString("c", "add").AddQueryString("id", id);
			if (folderId != Folder.Empty) {
				request.AddQueryString("folderId", folderId);
			}

			// true marks the request as needing the password; every Preset.ashx change here passes
			// it, while the listFolders read does not. A missing response or head counts as
			// failure rather than throwing, and only status 200 counts as success.
			return this.ExecuteRequest<Response>(request, CancellationToken, true)
				.ContinueWith(aTask =>
				{
					var response = aTask.Result.Data;
					return response != null && response.Head != null && response.Head.Status == 200;
				}, cancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
		}

		public Task<bool> RemoveUserPreset(string id, CancellationToken cancellationToken)
		{
			var request = RestRequest.Get().WithUrl("Preset.ashx").AddQueryString("c", "remove").AddQueryString("id", id);

			return
				this.ExecuteRequest<Response>(request, CancellationToken, true)
					.ContinueWith(aTask =>
					{
						var response = aTask.Result.Data;
						return response != null && response.Head != null && response.Head.Status == 200;
					}, cancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
		}

		public Task<bool> AddFolder(string name, CancellationToken cancellationToken)
		{
			var request = RestRequest.Get().WithUrl("Preset.ashx").AddQueryString("c", "addFolder").AddQueryString("name", name);

			return
				this.ExecuteRequest<Response>(request, CancellationToken, true)
					.ContinueWith(aTask =>
					{
						var response = aTask.Result.Data;
						// Success means the first body item's text is exactly "Folder added". An
						// empty body makes Body[0] throw, which faults the returned task.
						return response.Body[0].Text == "Folder added";
					}, cancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
		}

		public Task<bool> RemoveFolder(string folderId, CancellationToken cancellationToken)
		{
			var request = RestRequest.Get().WithUrl("Preset.ashx").AddQueryString("c", "removeFolder").AddQueryString("folderId", folderId);

			return
				this.ExecuteRequest<Response>(request, CancellationToken, true)
					.ContinueWith(aTask =>
					{
						// Removal counts as successful only when the response body holds no items.
						var response = aTask.Result.Data;
						return response.Body.Count == 0;
					}, cancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
		}

		public Task<bool> RenameFolder(string folderId, string newName, CancellationToken cancellationToken)
		{
			var request = RestRequest.Get()
				.WithUrl("Preset.ashx")
				.AddQueryString("c", "renameFolder")
				.AddQueryString("folderId", folderId)
				.AddQueryString("name", newName);

			return
				this.ExecuteRequest<Response>(request, CancellationToken, true)
					.ContinueWith(aTask =>
					{
						var response = aTask.Result.Data;
						// As with RemoveFolder, an empty response body is the only success signal.
						return response.Body.Count == 0;
					}, cancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
		}

		/// <summary>
		/// Generic core of the browse calls. aRequestFn builds the request, and aCastFn maps each
		/// TSource to TDest inside ListSnapshot. aExistingSnapshot is what a NotModified reply
		/// returns, which is null when the caller passed none.
		/// </summary>
		Task<ISnapshot<TDest>> GetSnapshot<TSource, TDest>(
			Func<IRestRequest> aRequestFn,
			Func<TSource, TDest> aCastFn,
			ISnapshot<TDest> aExistingSnapshot,
			CancellationToken aCancellationToken) where TSource : IDeserializable<TuneInClient>
		{
			var request = aRequestFn();

			return
				this.ExecuteRequest<ExactResponse<TSource>>(request, aCancellationToken)
					.ContinueWith(aTask =>
					{
						if (aTask.Result.StatusCode == HttpStatusCode.NotModified) {
							return aExistingSnapshot;
						}
						var result = aTask.Result.Data.Body;

						var list = new List<TSource>();
						foreach (var r in result) {
							r.Deserialize(this);
							// Every item is deserialized before filtering, and only an IBody
							// target is filtered. An item with an Id is kept only if IsValid, and
							// one with a null Id is always kept. For example, bodies with a valid
							// Id, an invalid Id and no Id give a two-item snapshot.
							if (typeof(TDest) == typeof(IBody)) {
								var b = (IBody)r;
								if (b.Id != null) {
									if (b.IsValid()) {
										list.Add(r);
									}
								} else {
									list.Add(r);
								}
							} else {
								list.Add(r);
							}
						}

						return (ISnapshot<TDest>)new ListSnapshot<TSource, TDest>(list, aCastFn);
					}, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
		}

		/// <summary>
		/// Home variant of GetSnapshot: it always appends one extra entry and drops nothing.
		/// </summary>
		Task<ISnapshot<IBody>> GetHomeSnapshot(
			Func<IRestRequest> aRequestFn,
			Func<Body, IBody> aCastFn,
			ISnapshot<IBody> aExistingSnapshot,
			CancellationToken aCancellationToken)
		{
			var request = aRequestFn();

			return
				this.ExecuteRequest<ExactResponse<Body>>(request, aCancellationToken)
					.ContinueWith(aTask =>
					{
						if (aTask.Result.StatusCode == HttpStatusCode.NotModified) {
							return aExistingSnapshot;
						}
						var result = aTask.Result.Data.Body;
						// The entry is added before the loop so it is deserialized like the
						// service's items. Its absolute Link, built as BaseUri without a trailing
						// slash plus Browse.ashx?c=popular, is cut back by RelativeUrl when
						// browsed.
						result.Add(new Body
						{
							Text = "Trending on TuneIn",
							Key = kHomePopular,
							Link = iOptions.BaseUri.TrimEnd('/') + "/Browse.ashx?c=popular",
							Type = "outline"
						});
						foreach (var r in result) {
							r.Deserialize(this);
						}
						return (ISnapshot<IBody>)new ListSnapshot<Body, IBody>(result, aCastFn);
					}, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
		}

		/// <summary>
		/// Search variant: items for which IsInvalidSearchResult is true are dropped before
		/// deserialization, so they are never deserialized.
		/// </summary>
		Task<ISnapshot<IBody>> GetSearchSnapshot(
			Func<IRestRequest> aRequestFn,
			Func<Body, IBody> aCastFn,
			ISnapshot<IBody> aExistingSnapshot,
			CancellationToken aCancellationToken)
		{
			var request = aRequestFn();

			return
				this.ExecuteRequest<ExactResponse<Body>>(request, aCancellationToken)
					.ContinueWith(aTask =>
					{
						if (aTask.Result.StatusCode == HttpStatusCode.NotModified) {
							return aExistingSnapshot;
						}
						var result = aTask.Result.Data.Body;

						var list = new List<Body>();
						foreach (var r in result) {
							if (!r.IsInvalidSearchResult()) {
								r.Deserialize(this);
								list.Add(r);
							}
						}

						return (ISnapshot<IBody>)new ListSnapshot<Body, IBody>(list, aCastFn);

					}, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
		}

		Task<ISnapshot<IChild>> GetSnapshotWithKey(
			Func<Child, IChild> aCastFn,
			ISnapshot<IChild> aExistingSnapshot,
			CancellationToken aCancellationToken,
			string aLink,
			string aKey)
		{
			var urlLink = RelativeUrl(aLink);
			var request = RestRequest.Get().WithUrl(urlLink);

			return
				this.ExecuteRequest<ExactResponse<Body>>(request, aCancellationToken)
					.ContinueWith(aTask =>
					{
						if (aTask.Result.StatusCode == HttpStatusCode.NotModified) {
							return aExistingSnapshot;
						}
						var items = aTask.Result.Data.Body;

						foreach (var item in items) {
							var body = (IBody)item;
							// Only the first item matching aKey by Key or Text is deserialized,
							// and its Children become the snapshot. The remaining items are left
							// undeserialized, and no match gives an empty snapshot rather than
							// null.
							if (body.Key == aKey || body.Text == aKey) {
								item.Deserialize(this);
								return (ISnapshot<IChild>)new ListSnapshot<Child, IChild>(body.Children, aCastFn);
							}
						}

						return (ISnapshot<IChild>)new ListSnapshot<Child, IChild>(new List<Child>(), aCastFn);
					}, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
		}


		/// <summary>
		/// A link from the service, relative to BaseUri. The service's links may be http while
		/// BaseUri is https, so only the path after BaseUri's path is kept.
		/// </summary>
		string RelativeUrl(string aLink)
		{
			var basePath = new Uri(iOptions.BaseUri).AbsolutePath.TrimEnd('/');
			// For example, with a base path of "/api", a link whose path and query are
			// "/api/Browse.ashx?id=s1" becomes "Browse.ashx?id=s1", dropping scheme and host.
			// Substring cuts by length alone and does not compare the prefix.
			return new Uri(aLink).PathAndQuery.Substring(basePath.Length).TrimStart('/');
		}

		/// <summary>
		/// The linked source cancels when either the client's source or the caller's token does, so
		/// both Dispose and callers can stop a request. aPasswordRequired is passed to the session
		/// unchanged.
		/// </summary>
		Task<IRestResponse<T>> ExecuteRequest<T>(IRestRequest request, CancellationToken aCancellationToken, bool aPasswordRequired = false)
			where T : new()
		{
			var cts = CancellationTokenSource.CreateLinkedTokenSource(iCancellationTokenSource.Token, aCancellationToken);
			return iTuneInSession.Execute<T>(request, cts.Token, aPasswordRequired);
		}

		/// <summary>
		/// Untyped twin of the method above, for responses not deserialized into a type.
		/// </summary>
		Task<IRestResponse> ExecuteRequest(IRestRequest request, CancellationToken aCancellationToken, bool aPasswordRequired = false)
		{
			var cts = CancellationTokenSource.CreateLinkedTokenSource(iCancellationTokenSource.Token, aCancellationToken);
			return iTuneInSession.Execute(request, cts.Token, aPasswordRequired);
		}

		Task<ISnapshot<IBody>> CleanSearchSnapshot(Task<ISnapshot<IBody>> aSnapshotTask, CancellationToken aCancellationToken, string aSearch)
		{
			ISnapshot<IBody> snapshot = null;
			// Headings that mark a grouped search reply, compared against each item's lowercased
			// Text.
			var strings = new[] { "local stations", "shows", "stations", "all stations", "by genre" };
			var tcs = new TaskCompletionSource<ISnapshot<IBody>>();

			// Runs with no token and no options so it executes for every outcome and forwards
			// cancellation or faults to tcs, which otherwise would never complete.
			aSnapshotTask.ContinueWith(task =>
			{
				if (task.IsCanceled) {
					tcs.TrySetCanceled();
					return;
				}
				if (task.IsFaulted) {
					tcs.TrySetException(task.Exception.InnerExceptions);
					return;
				}

				// Only the fragment Read delivers for index 0 and count 5 is inspected, so a
				// heading after the fifth item is not seen. An error reported by Read faults the
				// returned task.
				task.Result.Read(0, 5, aCancellationToken,
					aFragment =>
					{
						var contains = false;
						// If any item matches a heading, the single section whose text equals
						// aSearch is chosen, and for "stations" "all stations" also matches.
						// Single throws on zero or several matches, which the catch turns into an
						// empty section. For example, items "Stations" and "All Stations" both
						// match, giving an empty result.
						foreach (var item in aFragment.Data) {
							foreach (var s in strings) {
								contains |= (item.Text.ToLower() == s);
							}
						}

						if (contains) {
							IBody body;
							try {
								if (aSearch == "stations") {
									body = aFragment.Data.Single(b => b.Text.ToLower() == aSearch || b.Text.ToLower() == "all stations");
								} else {
									body = aFragment.Data.Single(b => b.Text.ToLower() == aSearch);
								}
							} catch {
								body = new Body { Children = new List<Child>() };
							}

							// The chosen section's Children are turned into bodies by ChildToBody.
							snapshot = body.Children.ChildToBody();
						} else {
							// An ungrouped reply is passed through unchanged.
							snapshot = task.Result;
						}

						// A null snapshot is replaced by an empty ListSnapshot, so the task does
						// not resolve to null.
						if (snapshot != null) {
							tcs.SetResult(snapshot);
						} else {
							tcs.SetResult(new ListSnapshot<IBody>(new IBody[0]));
						}
					},
					aEx => tcs.SetException(aEx),
					null);

			}, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);

			return tcs.Task;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The shared source is cancelled before the session is disposed, so pending requests see
		/// cancellation first. The finalizer path, with disposing false, does nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing) {
				iCancellationTokenSource.Cancel();
				iTuneInSession.Dispose();
			}
		}
	}
}
