/*
 * Adds, creates, deletes and removes playlist entries through a Ralvivel client.
 * GetAvailablePlaylists has to run before AddItemsToPlaylist or CreatePlaylist: it fetches the
 * item's playlist form, stores the form's submit URL in currentItemAddToUrl, and returns one datum
 * per existing playlist. Those two methods then build their request URLs from that stored URL,
 * while delete and remove read their URLs from tags on the datums passed in. Each successful
 * change pushes a signal onto WhenPlaylistsChanged. Every client request carries the instance-wide
 * cancellation token, which Dispose cancels; the overloads and operations the service lacks throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Ralvivel.Objects;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace Ralvivel.MediaEndpoint
{
    public class RalvivelPlaylistManager : IRalvivelPlaylistManager, IMediaEndpointPlaylists, IDisposable
    {
        private const string kNotSupportedByRalvivel = "Not supported by Ralvivel";
        /// <summary>
        /// Used two ways: as the query parameter that carries the target playlist id, and as the
        /// ParameterId of the form field that lists the playlists.
        /// </summary>
        private const string kPlaylistIdKey = "p";
        /// <summary>
        /// Option key for the "new playlist" entry. It is skipped when listing, and sent as the "p"
        /// value to ask for the creation form.
        /// </summary>
        private const string kNewPlaylistKey = "new";
        /// <summary>
        /// ParameterId of the creation form's name field; its value becomes the query parameter
        /// name in the creation URL.
        /// </summary>
        private const string kNewPlaylistNameFieldKey = "name";

        private readonly IRalvivelClient client;
        private readonly ITagManager tagManager;

        /// <summary>
        /// Emits a null value after each successful change and is disposed in Dispose.
        /// </summary>
        private readonly Subject<object> observablePlaylistsChanged;
        /// <summary>
        /// Lives as long as the instance and is cancelled only by Dispose, so disposing aborts all
        /// outstanding requests.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Replaced on every GetAvailablePlaylists call, so starting a new listing cancels one that
        /// is still running.
        /// </summary>
        private CancellationTokenSource listRequestTokenSource;

        private IMediaMetadata currentItem;
        /// <summary>
        /// Null until a listing completes successfully, and set back to null at the start of every
        /// listing. Add and create assert on it, so they fail if no listing succeeded first.
        /// </summary>
        private string currentItemAddToUrl;

        public RalvivelPlaylistManager(string serviceId, IRalvivelClient client, ITagManager tagManager)
        {
            ServiceId = serviceId;
            this.client = client;
            this.tagManager = tagManager;

            observablePlaylistsChanged = new Subject<object>();
            cancellationTokenSource = new CancellationTokenSource();
        }

        public IObservable<object> WhenPlaylistsChanged => observablePlaylistsChanged;
        public string ServiceId { get; }

        ///<inheritdoc />
        public async Task<IPlaylistAddResponse> AddItemsToPlaylist(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToAdd)
        {
            Do.Assert(playlist != null, "Can't add to empty playlist");
            Do.Assert(itemsToAdd != null && itemsToAdd.Count > 0, "Can't add nothing to a playlist.");
            Do.Assert(!string.IsNullOrEmpty(currentItemAddToUrl), "No endpoint to talk to.");

            // Only the count of itemsToAdd is checked; the request carries just the stored URL
            // plus the playlist id. For example, "x/add" and id "42" give "x/add?p=42".
            var playlistUrl = $"{currentItemAddToUrl}?{kPlaylistIdKey}={playlist.Id}";

            var response = await client.MakePlaylistRequest(playlistUrl, cancellationTokenSource.Token);
            // Only a Message reply counts as success. Any other reply type returns a failed
            // response rather than throwing.
            var wasSuccess = response.Type == ERalvivelObjectType.Message;

            // notify on success
            if (wasSuccess)
            {
                NotifyPlaylistsChanged();
            }

            // Callers can read only Success; the Response property throws.
            return new AddResponse(wasSuccess);
        }

        ///<inheritdoc />
        public Task<IPlaylistAddResponse> AddItemsToPlaylist(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToAdd, int afterIndex)
        {
            // Ralvivel takes no insert position, so this overload always throws.
            throw new NotSupportedException($"Not supported by Ralvivel. Use AddItemsToPlaylist(playlist, itemsToAdd) instead.");
        }

        ///<inheritdoc />
        public async Task<IPlaylistCreateResponse> CreatePlaylist(IMediaMetadata creationInformation, IReadOnlyList<IMediaMetadata> itemsToAdd)
        {
            Do.Assert(creationInformation != null, "Can't create playlist without info");
            Do.Assert(itemsToAdd != null && itemsToAdd.Count > 0, "Can't add nothing to a new playlist with Ralvivel.");
            Do.Assert(!string.IsNullOrEmpty(currentItemAddToUrl), "No endpoint to talk to.");

            // get the user chose name
            var newPlaylistName = creationInformation[tagManager.Playlist.Title]?.Value ?? string.Empty;
            Do.Assert(!string.IsNullOrEmpty(newPlaylistName), "New playlists need a name.");

            // make a playlist creation form object request
            var creationFormUrl = currentItemAddToUrl + $"?{kPlaylistIdKey}={kNewPlaylistKey}";
            var creationFormObject = await client.MakePlaylistRequest(creationFormUrl, cancellationTokenSource.Token);
            Do.Assert(creationFormObject.Type == ERalvivelObjectType.Form, $"Expected 'Form' but recieved: {creationFormObject.Type}");

            // make sure it's not a login form for some reason
            var creationForm = creationFormObject.AsForm();
            Do.Assert(!creationForm.IsLoginForm(), "Expected playlist form, got login form instead.");

            // get the name field, and the create new playlist button
            var nameField = creationForm.FormFields?.SingleOrDefault(x => x.ParameterId == kNewPlaylistNameFieldKey);
            // SingleOrDefault returns null when there is no submit button or FormButtons is null,
            // and throws when there is more than one.
            var createNewButton = creationForm.FormButtons?.SingleOrDefault(x => x.Type == EFormButtonType.Submit);
            Do.Assert(nameField != null, "Unable to find a suitable field for name");
            Do.Assert(createNewButton != null, "Unable to find suitable button to create playlist");

            // get the actual creation URL
            var creationUrl = createNewButton.Url + $"?{nameField.ParameterId}={Uri.EscapeDataString(newPlaylistName)}";
            var response = await client.MakePlaylistRequest(creationUrl, cancellationTokenSource.Token);
            var wasSuccess = response.Type == ERalvivelObjectType.Message;

            // notify on success
            if (wasSuccess)
            {
                NotifyPlaylistsChanged();
            }

            return new CreateResponse(wasSuccess);
        }

        ///<inheritdoc />
        public Task<IPlaylistCreateResponse> CreatePlaylist(IMediaMetadata creationInformation)
        {
            throw new NotSupportedException($"Not supported by Ralvivel. Use CreatePlaylist(info, items) instead.");
        }

        ///<inheritdoc />
        public async Task<bool> DeletePlaylist(IMediaDatum playlist)
        {
            Do.Assert(playlist != null, "Can't delete a null playlist");

            // get the delete endpoint
            var deleteUrl = playlist[tagManager.Playlist.Delete]?.Value;
            Do.Assert(!string.IsNullOrEmpty(deleteUrl), "No delete endpoint to work with");

            // Because of ConfigureAwait(false), the notification below may run on a thread-pool
            // thread, not the caller's context.
            var response = await client.MakePlaylistRequest(deleteUrl, cancellationTokenSource.Token).ConfigureAwait(false);
            // Any non-null reply counts as success here, unlike add and create, which require a
            // Message reply.
            var wasSuccess = response != null;

            // notify on success
            if (wasSuccess)
            {
                NotifyPlaylistsChanged();
            }

            return wasSuccess;
        }

        ///<inheritdoc />
        public async Task<IReadOnlyList<IMediaDatum>> GetAvailablePlaylists(IMediaMetadata itemToAdd, CancellationToken cancellationToken)
        {
            // State is cleared before any request is made, so a listing that fails or is cancelled
            // leaves no stale add URL behind.
            currentItem = null;
            currentItemAddToUrl = null;
            // Cancels and disposes the previous listing's source before creating a new one.
            ResetListRequestTokenSource(true);
            // The linked token fires if the instance is disposed, if another listing starts, or if
            // the caller cancels.
            using (var linkedSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationTokenSource.Token, listRequestTokenSource.Token, cancellationToken))
            {
                var token = linkedSource.Token;

                // store the item we're being asked to look at adding to a playlist
                currentItem = itemToAdd;
            
                // get the actual playlists play the item can be added to
                var playlistOptionsUrl = itemToAdd[tagManager.Playlist.AddTo]?.Value ?? string.Empty;
                // Throws a plain Exception here, unlike the Do.Assert checks used elsewhere.
                if (string.IsNullOrEmpty(playlistOptionsUrl))
                {
                    throw new Exception($"Item does not have a playlist 'AddTo' tag");
                }

                // request the form that has nested the list of playlists
                var playlistFormObject = await client.GetContainerContents(playlistOptionsUrl, token);
                Do.Assert(playlistFormObject.Type == ERalvivelObjectType.Form, $"Expected 'Form' but recieved: {playlistFormObject.Type} instead");

                // Make sure it's not a login form, because for some reason..
                var playlistForm = playlistFormObject.AsForm();
                Do.Assert(!playlistForm.IsLoginForm(), "Expected playlist form, got login form instead.");

                //---------------- the playlist form

                // get the 'p' field, with all the available playlists on it
                var availablePlaylistField = playlistForm.FormFields?.SingleOrDefault(x => x.ParameterId == kPlaylistIdKey);

                // have the form, but no playlists field, that's no good
                Do.Assert(availablePlaylistField != null, "No playlist form 'p' field for listing playlists");

                // the field that is for the playlists. Is it at least of the right type?
                Do.Assert(availablePlaylistField.Type == EFormFieldType.Select, $"'p' field found, but was of the wrong type");

                // and are there any options on it..
                Do.Assert(availablePlaylistField.Options != null, $"'p' field found, but there were no options");

                // also examine the form for the "AddTo" button
                var addToButton = playlistForm.FormButtons?.SingleOrDefault(x => x.Type == EFormButtonType.Submit);

                // have the form, but no 'addTo' button, that's no good
                Do.Assert(addToButton != null, "No 'add to' button found as part of form");
                // The add URL is stored only after every check on the form has passed.
                Do.Assert(!string.IsNullOrEmpty(addToButton.Url), "'AddTo' button found, but no URL present");

                // note the url to go to when we want to add the current item
                currentItemAddToUrl = addToButton.Url;

                //--------------- the playlists
                var availablePlaylists = new List<IMediaDatum>(availablePlaylistField.Options.Count);
                // Each option's key becomes the playlist id and its value the title. Options
                // {"new":"New playlist","17":"Chill"} yield one datum, id "17" titled "Chill".
                foreach (var item in availablePlaylistField.Options)
                {
                    // skip the 'new playlist' option
                    if (item.Key == kNewPlaylistKey)
                    {
                        continue;
                    }
                
                    // otherwise construct a playlist tag
                    var playlist = new MediaDatum(item.Key, new []
                    {
                        tagManager.Playlist.Playlist
                    });
                
                    // add the title
                    playlist.Add(tagManager.Container.Title, item.Value);

                    availablePlaylists.Add(playlist);
                }

                return availablePlaylists;
            }
        }

        ///<inheritdoc />
        public Task<IPlaylistModifyResponse> ModifyPlaylistMetadata(IMediaDatum playlist, IMediaMetadata modificationInformation)
        {
            throw new NotSupportedException(kNotSupportedByRalvivel);
        }

        ///<inheritdoc />
        public Task<IPlaylistMoveResponse> MovePlaylistItems(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToMove, int afterIndex)
        {
            throw new NotSupportedException(kNotSupportedByRalvivel);
        }

        ///<inheritdoc />
        public Task<IPlaylistRemoveResponse> RemoveItemsFromPlaylist(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToRemove)
        {
            // go through all the items
            var tasks = new Task<bool>[itemsToRemove.Count];
            // Starts one task per item, and all of them run concurrently. An item without a
            // RemoveFrom tag counts as removed and sends no request.
            for (int x = 0; x < tasks.Length; ++x)
            {
                var removeFromUrl = itemsToRemove[x][tagManager.Playlist.RemoveFrom]?.Value;
                // The continuation turns a faulted or cancelled request, or a null reply, into
                // false instead of an exception. The continuation is itself tied to the instance
                // token, so it is cancelled on dispose.
                tasks[x] = string.IsNullOrEmpty(removeFromUrl) ? Task.FromResult(true) : client.MakePlaylistRequest(removeFromUrl, cancellationTokenSource.Token).ContinueWith(t => !t.IsFaulted && !t.IsCanceled && t.Result != null, cancellationTokenSource.Token);
            }

            // notify all have completed
            var response = Task.WhenAll(tasks).ContinueWith<IPlaylistRemoveResponse>(t =>
            {
                // WhenAll cancels when any task cancels, and NotOnCanceled then skips this
                // continuation, so the returned task itself ends cancelled.
                if (t.IsFaulted)
                    return new RemoveResponse(false);
                
                var success = true;
                // Every result must be true: true, false, true gives false and no notification.
                foreach (var item in t.Result)
                {
                    success &= item;
                }

                // notify on success
                if (success)
                {
                    NotifyPlaylistsChanged();
                }

                return new RemoveResponse(success);
            }, cancellationTokenSource.Token, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);

            return response;
        }

        ///<inheritdoc />
        public Task<IPlaylistClearResponse> ClearPlaylist(IMediaDatum playlist)
        {
            throw new NotSupportedException(kNotSupportedByRalvivel);
        }

        private void NotifyPlaylistsChanged()
        {
            // Subscribers learn only that something changed, not what changed.
            observablePlaylistsChanged?.OnNext(null);
        }

        /// <summary>
        /// Dispose passes createNew false so that no new source is made after disposal.
        /// </summary>
        private void ResetListRequestTokenSource(bool createNew = true)
        {
            if (listRequestTokenSource != null)
            {
                // Cancel runs before Dispose so that a listing awaiting the linked token sees the
                // cancellation.
                listRequestTokenSource.Cancel();
                listRequestTokenSource.Dispose();
                listRequestTokenSource = null;
            }
            if (createNew)
            { listRequestTokenSource = new CancellationTokenSource(); }
        }

        #region responses

        /// <summary>
        /// This and the other two response classes carry only Success; their Response property
        /// always throws.
        /// </summary>
        private class AddResponse: IPlaylistAddResponse
        {
            public AddResponse(bool wasSuccess)
            {
                Success = wasSuccess;
            }

            public bool Success { get; }
            public IMediaDatum Response => throw new NotSupportedException(kNotSupportedByRalvivel);
        }

        private class CreateResponse : IPlaylistCreateResponse
        {
            public CreateResponse(bool wasSuccess)
            {
                Success = wasSuccess;
            }
            
            public bool Success { get; }
            public IMediaDatum Response => throw new NotSupportedException(kNotSupportedByRalvivel);
        }

        private class RemoveResponse : IPlaylistRemoveResponse
        {
            public RemoveResponse(bool wasSuccess)
            {
                Success = wasSuccess;
            }
            
            public bool Success { get; }
            public IMediaDatum Response => throw new NotSupportedException(kNotSupportedByRalvivel);
        }

        #endregion

        #region disposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cancels all requests still in flight, including any listing, through its linked
                // token.
                cancellationTokenSource.Cancel();
                cancellationTokenSource.Dispose();

                // Cancels and releases the listing source without replacing it.
                ResetListRequestTokenSource(false);

                // Disposed last, after all requests are cancelled.
                observablePlaylistsChanged.Dispose();
            }
        }
        #endregion
    }
}
