using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using meldaTo;
using CyreTro.Net.ControlPoint;
using CyreTro.Net.ControlPoint.Proxies;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Concrete network pins service.
    /// </summary>
    public sealed class ServicePinsNetwork : ServicePins
    {
        /// <summary>
        /// Control point proxy for the pins service; events and Begin/End actions all go through
        /// it.
        /// </summary>
        private readonly ICpProxyAvCyretroOrgPins1 service;
        /// <summary>
        /// True only between OnSubscribe and OnUnsubscribe; IdArray events are ignored while false.
        /// </summary>
        private bool subscribed;
        /// <summary>
        /// Completed by the first initial event; null whenever no subscription is active.
        /// </summary>
        private TaskCompletionSource<bool> subscribedSource;

        /// <summary>
        /// Cache of pin details for this device, created per subscription and disposed on
        /// unsubscribe.
        /// </summary>
        private IIdCacheSession<IPin> cacheSession;

        /// <summary>
        /// Create an instance of the network proxy for the ServicePins service.
        /// </summary>
        /// <param name="device">Injector device to update when data changes.</param>
        /// <param name="service">API object to communicate with via ControlPoint.</param>
        /// <param name="log">Diagnostic logger.</param>
        public ServicePinsNetwork(IInjectorDevice device, ICpProxyAvCyretroOrgPins1 service, ILog log)
            : base(device, log)
        {
            this.service = service;
            // Handlers are registered once here so that every later Subscribe delivers events to
            // this instance.
            this.service.SetPropertyIdArrayChanged(HandleIdArrayChanged);
            this.service.SetPropertyInitialEvent(HandleInitialEvent);
            this.service.SetPropertyAccountMaxChanged(HandleAccountMaxChanged);
            this.service.SetPropertyCloudConnectedChanged(HandleCloudConnectedChanged);
        }

        /// <summary>
        /// Dispose of the service.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            service.Dispose();
        }

        /// <summary>
        /// Subscribe to the service. This method is called by the device when it needs the service for fetching pin data.
        /// </summary>
        /// <exception cref="OperationCanceledException">Thrown if the subscription is cancelled by calling Unsubscribe before the subscription is completed.</exception>
        protected override Task OnSubscribe()
        {
            // Only one subscription at a time; OnUnsubscribe resets this field to null so a new
            // one can start.
            Do.Assert(subscribedSource == null);
            subscribedSource = new TaskCompletionSource<bool>();
            // The session id includes the device Udn, and ReadList fetches whichever ids are not
            // yet cached.
            cacheSession = Device.Network.PinCache.CreateSession(string.Format(kCacheIdFormat, Device.Udn), ReadList);
            // Both supervisors start from an empty id list until the first IdArray event supplies
            // real ids.
            this.mediaSupervisor = new MediaSupervisor<IMediaPreset>(Device.Network, new PinsSnapshot(this, Device.Network, cacheSession, new List<uint>(), this, true, AddTask));
            this.mediaSupervisorSparse = new MediaSupervisor<IMediaPreset>(Device.Network, new PinsSnapshot(this, Device.Network, cacheSession, new List<uint>(), this, false, AddTask));
            // Subscribe only after the session and supervisors exist, because HandleIdArrayChanged
            // uses them.
            service.Subscribe();
            subscribed = true;
            // The task completes only once the initial event has delivered DeviceMax and the
            // modes.
            return subscribedSource.Task;
        }

        protected override void OnCancelSubscribe()
        {
            if (subscribedSource != null)
            {
                // TrySetCanceled is used because the task may already be completed by the initial
                // event.
                subscribedSource.TrySetCanceled();
            }
        }

        /// <summary>
        /// Initial event callback.
        /// </summary>
        /// <remarks>
        /// Called by the Control Point implementation in response to the initial DS action being async.
        /// </remarks>
        private void HandleInitialEvent()
        {
            disposeHandler.WhenNotDisposed(() =>
            {
                // DeviceMax must be known before the subscription completes, because Set uses it
                // to route an index.
                DeviceMax = service.PropertyDeviceMax();

                var modes = service.PropertyModes();
                // The Modes property may hold a single string or a JSON array; this converter
                // accepts either.
                var modeConverter = new SingleValueOrArrayJsonConverter<string>();

                try
                {
                    var deserializedModes = JsonConvert.DeserializeObject<IEnumerable<string>>(modes, new JsonConverter[] { modeConverter });
                    AddSupportedModes(deserializedModes);
                }
                catch (Exception e)
                {
                    // A bad Modes value is only logged, and the subscription still completes
                    // below.
                    LogExtensions.Write(log.With(nameof(ServicePins), "HandleInitialEvent"), $"Failed to deserialise the 'Modes' property from the DS. Reported: \"{modes}\".", e);
                }

                // If the subscription was cancelled, calling SetResult on the cancelled task would
                // throw.
                if (!subscribedSource.Task.IsCanceled)
                {
                    subscribedSource.SetResult(true);
                }
            });
        }

        private void HandleAccountMaxChanged()
        {
            disposeHandler.WhenNotDisposed(() =>
            {
                // The property is read on the event thread, then the value is applied on the
                // network thread.
                var updateMax = service.PropertyAccountMax();

                Device.Network.Schedule(() =>
                {
                    disposeHandler.WhenNotDisposed(() =>
                    {
                        accountMaxCount.Update(updateMax);
                        // An account maximum of zero means account pins are disabled.
                        accountPinsEnabled.Update(updateMax != 0);
                    });
                });
            });
        }

        private void HandleCloudConnectedChanged()
        {
            disposeHandler.WhenNotDisposed(() =>
            {
                var value = service.PropertyCloudConnected();

                Device.Network.Schedule(() =>
                {
                    disposeHandler.WhenNotDisposed(() =>
                    {
                        cloudConnected.Update(value);
                    });
                });
            });
        }

        /// <summary>
        /// Release the device subscription to the service. Device calls when no longer interested in pin/ID information.
        /// </summary>
        /// <remarks>
        /// After unsubscribing, pins in the pin array should be undefined until a new subscription can provide updated data.
        /// </remarks>
        protected override void OnUnsubscribe()
        {
            // Events are stopped first so no handler runs against the objects disposed below.
            service?.Unsubscribe();

            mediaSupervisor?.Dispose();
            mediaSupervisor = null;

            mediaSupervisorSparse?.Dispose();
            mediaSupervisorSparse = null;

            cacheSession?.Dispose();
            cacheSession = null;

            // Clearing the source lets the Assert in the next OnSubscribe pass.
            subscribedSource = null;

            subscribed = false;
        }

        /// <summary>
        /// Instruct service to install the preset at the current index on the device. Device calls when a pin is invoked.
        /// </summary>
        /// <param name="id">Identifier that provides information on the preset to invoke.</param>
        /// <remarks>
        /// This action may fail due to network issues, no preset configured at that index, or the preset is not configured
        /// correctly on the device.
        /// </remarks>
        public override Task InvokeId(uint id)
        {
            // The Begin/End callback is turned into a task; failures are logged and also returned
            // to the caller as a faulted task.
            var taskSource = new TaskCompletionSource<bool>();
            service.BeginInvokeId(id, ptr =>
            {
                try
                {
                    service.EndInvokeId(ptr);
                    taskSource.SetResult(true);
                }
                catch (Exception e)
                {
                    taskSource.SetException(e);
                }
            });
            taskSource.Task.ContinueWith(t =>
            {
                LogExtensions.Write(this, "ServicePins.InvokeId", t.Exception);
            }, TaskContinuationOptions.OnlyOnFaulted);

            return taskSource.Task;
        }

        /// <summary>
        /// Instruct service to install the preset at the current index on the device. Device calls when a pin is invoked.
        /// </summary>
        /// <param name="index">Index of the pin to invoke.</param>
        /// <remarks>
        /// This action may fail due to network issues, no preset configured at that index, or the preset is not configured
        /// correctly on the device.
        /// </remarks>
        public override Task InvokeIndex(uint index)
        {
            var taskSource = new TaskCompletionSource<bool>();
            service.BeginInvokeIndex(index, ptr =>
            {
                try
                {
                    service.EndInvokeIndex(ptr);
                    taskSource.SetResult(true);
                }
                catch (Exception e)
                {
                    taskSource.SetException(e);
                }
            });
            taskSource.Task.ContinueWith(t =>
            {
                LogExtensions.Write(this, "ServicePins.InvokeIndex", t.Exception);
            }, TaskContinuationOptions.OnlyOnFaulted);

            return taskSource.Task;
        }

        /// <summary>
        /// Instruct the device to store the preset at the requested index to persistent memory. Device calls when a pin is assigned
        /// to the device.
        /// </summary>
        /// <param name="index">The index to store the pin at.</param>
        /// <param name="mode">Mode of the preset looking to be stored.</param>
        /// <param name="type">Type of the preset looking to be stored.</param>
        /// <param name="uri">Preset uri.</param>
        /// <param name="title">Preset title.</param>
        /// <param name="description">Preset description.</param>
        /// <param name="shuffle">Boolean flag to signify whether the preset is shuffling or not.</param>
        /// <param name="artworkUri">Uri for the preset's artwork. May be 'null'.</param>
        /// <remarks>
        /// Setting a limit on uri/title/description length may be a consideration where band width, device memory or rendering
        /// areas are limited.
        /// </remarks>
        public override Task Set(uint index, string mode, string type, string uri, string title, string description, bool shuffle, string artworkUri)
        {
            var taskSource = new TaskCompletionSource<bool>();
            var newUri = uri;
            // A null artwork uri is sent as an empty string.
            var newArtworkUri = artworkUri == null ? string.Empty : artworkUri;
            LogExtensions.Write(log.With(nameof(ServicePinsNetwork), "Set Pin"), "Setting new Pin...\nIndex: {0}\nMode: {1}\nType: {2}\nPin Uri: {3}\nTitle: {4}\nDescription: {5}\nShuffled? {6}\nArtwork: {7}", index, mode, type, newUri, title, description, shuffle, newArtworkUri);
            // Indices below DeviceMax are device slots and the rest are account slots, rebased to
            // zero. With DeviceMax 20, index 23 is account slot 3.
            if(index < DeviceMax)
            {
                service.BeginSetDevice(index, mode, type, newUri, title, description, newArtworkUri, shuffle, ptr =>
                {
                    try
                    {
                        service.EndSetDevice(ptr);
                        taskSource.SetResult(true);
                    }
                    catch (Exception e)
                    {
                        taskSource.SetException(e);
                    }
                });
            }
            else
            {
                service.BeginSetAccount(index - DeviceMax, mode, type, newUri, title, description, newArtworkUri, shuffle, ptr =>
                {
                    try
                    {
                        service.EndSetAccount(ptr);
                        taskSource.SetResult(true);
                    }
                    catch (Exception e)
                    {
                        taskSource.SetException(e);
                    }
                });
            }

            taskSource.Task.ContinueWith(t =>
            {
                LogExtensions.Write(this, "ServicePins.Set", t.Exception);
            }, TaskContinuationOptions.OnlyOnFaulted);

            return taskSource.Task;
        }

        /// <summary>
        /// Delete a pin from persistent memory. Device calls when a user unassigns a pin from a device.
        /// </summary>
        /// <param name="id">Identifier of the pin to delete from persistent memory.</param>
        public override Task Delete(uint id)
        {
            var taskSource = new TaskCompletionSource<bool>();
            // Clear takes the pin id, not a slot index.
            service.BeginClear(id, ptr =>
            {
                try
                {
                    service.EndClear(ptr);
                    taskSource.SetResult(true);
                }
                catch (Exception e)
                {
                    taskSource.SetException(e);
                }
            });

            taskSource.Task.ContinueWith(t =>
            {
                LogExtensions.Write(this, "ServicePins.Delete", t.Exception);
            }, TaskContinuationOptions.OnlyOnFaulted);

            return taskSource.Task;
        }

        /// <summary>
        /// Instruct the service to swap pin ids.
        /// </summary>
        /// <param name="index1">Index of the first pin to swap.</param>
        /// <param name="id1">Identifier of the first pin to swap.</param>
        /// <param name="index2">Index of the second pin to swap.</param>
        /// <param name="id2">Identifier of the second pin to swap.</param>
        public override Task Swap(uint index1, uint id1, uint index2, uint id2)
        {
            var taskSource = new TaskCompletionSource<bool>();
            // Only the indices go to the device; id1 and id2 are not sent.
            service.BeginSwap(index1, index2, ptr =>
            {
                try
                {
                    service.EndSwap(ptr);
                    taskSource.SetResult(true);
                }
                catch (Exception e)
                {
                    taskSource.SetException(e);
                }
            });

            taskSource.Task.ContinueWith(t =>
            {
                LogExtensions.Write(this, "ServicePins.Swap", t.Exception);
            }, TaskContinuationOptions.OnlyOnFaulted);

            return taskSource.Task;
        }

        private Task<IEnumerable<IIdCacheEntry<IPin>>> ReadList(IEnumerable<uint> aIdList)
        {
            var task = new TaskCompletionSource<IEnumerable<IIdCacheEntry<IPin>>>();
            // The ids are materialised once so that serialising and the failure log enumerate the
            // same list.
            aIdList = aIdList.ToList();
            var serialisedIdArray = JsonConvert.SerializeObject(aIdList);

            service.BeginReadList(serialisedIdArray, ptr =>
            {
                try
                {
                    service.EndReadList(ptr, out string outList);
                    // Each returned pin is wrapped as a cache entry keyed by its own id.
                    var result = JsonConvert.DeserializeObject<List<Pin>>(outList).Select(p => new IdCacheEntryPin(p));
                    task.SetResult(result);
                }
                catch (Exception e)
                {
                    LogExtensions.Write(log.With(nameof(ServicePinsNetwork), "ReadList"), "Pin Ids: [{0}] failed to read.", string.Join(",", aIdList));
                    task.SetException(e);
                }
            });

            task.Task.ContinueWith(t =>
            {
                LogExtensions.Write(this, "ServicePinsNetwork.ReadList", t.Exception);
            }, TaskContinuationOptions.OnlyOnFaulted);

            return task.Task;
        }

        /// <summary>
        /// Handle the IdArray being modified on the device.
        /// </summary>
        private void HandleIdArrayChanged()
        {
            disposeHandler.WhenNotDisposed(() =>
            {
                // In the id array, 0 marks an empty slot; the parse runs on the event thread.
                var idArray = JsonConvert.DeserializeObject<List<uint>>(service.PropertyIdArray());

                Device.Network.Schedule(() =>
                {
                    disposeHandler.WhenNotDisposed(() =>
                    {
                        if (subscribed)
                        {
                            // Only non-zero ids are valid cache keys; empty slots are still passed
                            // on for the sparse count and the snapshots.
                            cacheSession.SetValid(idArray.Where(v => v != 0).ToList());
                            UpdateSparseCount(idArray);
                            mediaSupervisor.Update(new PinsSnapshot(this, Device.Network, cacheSession, idArray, this, true, AddTask));
                            mediaSupervisorSparse.Update(new PinsSnapshot(this, Device.Network, cacheSession, idArray, this, false, AddTask));
                        }
                    });
                });
            });
        }
    }
}
