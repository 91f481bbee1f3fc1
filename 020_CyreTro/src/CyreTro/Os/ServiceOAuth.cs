/*
 * Connects a device's OAuth control-point proxy to the watchable state and task-based operations
 * of ServiceOAuth. Subscribing returns a task that the proxy's initial event completes; that event
 * also loads the supported service ids from a JSON array. Public-key and update-id changes are
 * read on the callback and published by scheduling onto Device.Network. A new update id also
 * triggers a status fetch, and the fetched status is applied only if it is not older than the last
 * observed id. Each token call adapts the proxy's Begin/End pair into a TaskCompletionSource and
 * logs failures. ServiceOAuthMock rejects every operation, and ProxyOAuth forwards each member to
 * a ServiceOAuth.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using meldaTo;
using CyreTro.Net.ControlPoint;
using CyreTro.Net.ControlPoint.Proxies;
using CyreTro.Os.App;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace CyreTro.Os
{
    internal class ServiceOAuthNetwork : ServiceOAuth
    {
        /// <summary>
        /// Property-change handlers are registered on this proxy in the constructor, and Dispose
        /// disposes it after base.Dispose.
        /// </summary>
        private readonly ICpProxyAvCyretroOrgOAuth1 iService;
        /// <summary>
        /// Created by OnSubscribe, completed by HandleInitialEvent, cancelled by OnCancelSubscribe
        /// and cleared by OnUnsubscribe; it is null whenever no subscription is pending or active.
        /// </summary>
        private TaskCompletionSource<bool> iSubscribedSource;

        private string gatewayAesIvString = string.Empty;
        private string gatewayAesKeyString = string.Empty;

        public ServiceOAuthNetwork(IInjectorDevice aDevice, ICpProxyAvCyretroOrgOAuth1 aService, ILog aLog)
            : base(aDevice, aLog)
        {
            iService = aService;

            // Handlers are attached before any Subscribe call, so the first property events reach
            // them.
            iService.SetPropertyPublicKeyChanged(HandlePublicKeyChanged);
            iService.SetPropertyUpdateIdChanged(HandleUpdateIdChanged);
            iService.SetPropertyInitialEvent(HandleInitialEvent);
        }

        public override void Dispose()
        {
            base.Dispose();

            iService.Dispose();
        }

        protected override Task OnSubscribe()
        {
            // A second subscribe without an unsubscribe in between fails this assertion;
            // OnUnsubscribe resets the field so the next subscribe passes.
            Do.Assert(iSubscribedSource == null);
            iSubscribedSource = new TaskCompletionSource<bool>();

            // The returned task does not complete here; it waits for HandleInitialEvent to set its
            // result.
            iService.Subscribe();

            return iSubscribedSource.Task;
        }

        protected override void OnCancelSubscribe()
        {
            if (iSubscribedSource != null)
            {
                // TrySetCanceled does not throw if the task has already completed or been
                // cancelled.
                iSubscribedSource.TrySetCanceled();
            }
        }

        protected override void OnUnsubscribe()
        {
            if (iService != null)
            {
                iService.Unsubscribe();
            }

            iSubscribedSource = null;
        }

        private void HandleInitialEvent()
        {
            disposeHandler.WhenNotDisposed(() =>
            {
                // Setting a result on a cancelled source would throw, so the result is skipped in
                // that case; the supported services are still loaded either way.
                if (!iSubscribedSource.Task.IsCanceled)
                {
                    iSubscribedSource.SetResult(true);
                }

                // The property holds a JSON array of strings; an array such as ["x","y"] adds "x"
                // and "y" to supportedServices.
                var supportedServicesString = iService.PropertySupportedServices();

                using (StringReader strReader = new StringReader(supportedServicesString))
                using (var jsonReader = new JsonTextReader(strReader))
                {
                    JArray arr = JArray.Load(jsonReader);

                    foreach (var item in arr)
                        supportedServices.Add(item.Value<string>());
                }
            });
        }

        private void HandlePublicKeyChanged()
        {
            disposeHandler.WhenNotDisposed(() =>
            {
                var publicKey = iService.PropertyPublicKey();

                // An empty key is logged and dropped, so watchablePublicKey keeps its last
                // non-empty value.
                if (string.IsNullOrEmpty(publicKey))
                {
                    log.With(nameof(ServiceOAuthNetwork), nameof(HandlePublicKeyChanged))
                        .Write($"PublicKey updated with empty value. Ignoring...");
                    return;
                }

                // The key is read on the event callback but published on Device.Network; the
                // disposal check runs again inside, because the service can be disposed before the
                // scheduled action runs.
                Device.Network.Schedule(() =>
                {
                    disposeHandler.WhenNotDisposed(() =>
                    {
                        watchablePublicKey.Update(publicKey);
                    });
                });
            });
        }

        private void HandleUpdateIdChanged()
        {
            disposeHandler.WhenNotDisposed(() =>
            {
                var updateId = iService.PropertyUpdateId();

                // The id is published on Device.Network, and then a fresh status is fetched; the
                // fetch is not cancelled if the id changes again, so UpdateServiceStatusInternal
                // later compares the fetched status's UpdateId with the value published by then.
                Device.Network.Schedule(() =>
                {
                    disposeHandler.WhenNotDisposed(() =>
                    {
                        watchableUpdateId.Update(updateId);
                    });
                });

                // Fetch ServiceStatus
                GetServiceStatus()
                    .ContinueWith(
                        t =>
                        {
                            // Last local update id might have incremented since Task was 
                            // started after GetServiceStatus.
                            if (t.IsFaulted)
                                this.Write("Failed to fetch new ServiceStatus...", t.Exception.GetBaseException());
                            else
                                UpdateServiceStatusInternal(t.Result);
                        },
                        TaskContinuationOptions.NotOnCanceled);
            });
        }

        public override Task<IServiceStatus> GetServiceStatus()
        {
            // The proxy's Begin/End pair is adapted into a task: the callback ends the call,
            // parses the returned string as a JSON object into a ServiceStatus, and sets the
            // result; a failure in either EndGetServiceStatus or the parsing faults the task
            // instead.
            var tcs = new TaskCompletionSource<IServiceStatus>();

            iService.BeginGetServiceStatus(ptr =>
            {
                try
                {
                    string ss;
                    iService.EndGetServiceStatus(ptr, out ss);

                    IServiceStatus status = null;

                    using (StringReader strReader = new StringReader(ss))
                    using (var jsonReader = new JsonTextReader(strReader))
                    {
                        JObject jobj = JObject.Load(jsonReader);
                        status = CyreTro.Os.ServiceStatus.FromJson(jobj);
                    }
                    tcs.SetResult(status);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            });

            // This continuation only logs faults; the returned task still carries the exception to
            // callers.
            tcs.Task
                .ContinueWith(
                    t => this.Write($"{nameof(ServiceOAuthNetwork)}.{nameof(GetServiceStatus)} ", t.Exception.GetBaseException()),
                    TaskContinuationOptions.OnlyOnFaulted);

            return tcs.Task;
        }

        public override Task SetToken(string serviceId, string tokenId, string refreshToken, bool isLongLived)
        {
            var tcs = new TaskCompletionSource<bool>();

            // A new random IV and key are generated on every call, each from a length of 16 and
            // RandomGenerator.
            var gatewayAesIv = EncryptionHelpers.GenerateRandomString(16, RandomGenerator);
            var gatewayAesKey = EncryptionHelpers.GenerateRandomString(16, RandomGenerator);

            byte[] encrypIv = new byte[] { };
            byte[] encrypKey = new byte[] { };
            byte[] encryptedToken = new byte[] { };

            bool didEncrypt = false;

            var reportedPublicKey = iService.PropertyPublicKey();

            try
            {
                // The IV and key are each RSA-encrypted with the public key the service currently
                // reports, and the refresh token is AES-encrypted with the plain IV and key after
                // PrefixContentLength has been applied to it.
                encrypIv = EncryptionHelpers.RsaEncryptString(iService.PropertyPublicKey(), gatewayAesIv);
                encrypKey = EncryptionHelpers.RsaEncryptString(iService.PropertyPublicKey(), gatewayAesKey);
                encryptedToken = EncryptionHelpers.AesEncryptString(
                    gatewayAesIv,
                    gatewayAesKey,
                    EncryptionHelpers.PrefixContentLength(refreshToken)
                );
                // The flag is set only after all three encryptions succeed; if any throws, the
                // task is faulted in the catch and no request is sent.
                didEncrypt = true;
            }
            catch (Exception ex)
            {
                log.With(nameof(ServiceOAuthNetwork), nameof(SetToken))
                   .Write("Failed to encrypt. Currently reported RSA key: " + iService.PropertyPublicKey());
                tcs.SetException(ex);
            }

            // This is deliberately asynchronous.
            if (didEncrypt)
            {
                // Both paths settle the same tcs: the catch faults it, or the SetToken callback
                // completes or faults it.
                iService.BeginSetToken(
                    serviceId,
                    tokenId,
                    encrypIv,
                    encrypKey,
                    encryptedToken,
                    isLongLived,
                    ptr =>
                    {
                        try
                        {
                            iService.EndSetToken(ptr);
                            tcs.SetResult(true);
                        }
                        catch (Exception ex)
                        {
                            tcs.SetException(ex);
                        }
                    }
                );
            }

            // Faults from either the encryption step or the proxy call are logged here and still
            // reach the caller through the returned task.
            tcs.Task
                .ContinueWith(t => this.Write(
                    $"{nameof(ServiceOAuthNetwork)}.{nameof(SetToken)}",
                    t.Exception
                    ), TaskContinuationOptions.OnlyOnFaulted);

            return tcs.Task;
        }

        public override Task ClearToken(string serviceId, string tokenId)
        {
            // Same Begin/End adaptation as GetServiceStatus, with true as the result once the
            // proxy confirms.
            var tcs = new TaskCompletionSource<bool>();

            iService.BeginClearToken(serviceId, tokenId, ptr =>
            {
                try
                {
                    iService.EndClearToken(ptr);
                    tcs.SetResult(true);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            });

            tcs.Task
                .ContinueWith(
                    t => this.Write($"{nameof(ServiceOAuthNetwork)}.{nameof(ClearToken)}", t.Exception.GetBaseException()),
                    TaskContinuationOptions.OnlyOnFaulted);

            return tcs.Task;

        }

        public override Task ClearShortLivedToken(string serviceId, string tokenId)
        {
            // Completes with true when EndClearShortLivedToken returns, or faults with its
            // exception.
            var tcs = new TaskCompletionSource<bool>();

            iService.BeginClearShortLivedToken(serviceId, tokenId, ptr =>
            {
                try
                {
                    iService.EndClearShortLivedToken(ptr);
                    tcs.SetResult(true);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            });

            tcs.Task
                .ContinueWith(
                    t => this.Write($"{nameof(ServiceOAuthNetwork)}.{nameof(ClearShortLivedToken)}", t.Exception.GetBaseException()),
                    TaskContinuationOptions.OnlyOnFaulted);

            return tcs.Task;
        }


        public override Task ClearLongLivedToken(string serviceId, string tokenId)
        {
            // Completes with true when EndClearLongLivedToken returns, or faults with its
            // exception.
            var tcs = new TaskCompletionSource<bool>();

            iService.BeginClearLongLivedToken(serviceId, tokenId,
                ptr =>
                {
                    try
                    {
                        iService.EndClearLongLivedToken(ptr);
                        tcs.SetResult(true);
                    }
                    catch (Exception ex)
                    {
                        tcs.SetException(ex);
                    }
                }
            );

            tcs.Task
                .ContinueWith(
                    t => this.Write($"{nameof(ServiceOAuthNetwork)}.{nameof(ClearLongLivedToken)}", t.Exception.GetBaseException()),
                    TaskContinuationOptions.OnlyOnFaulted);

            return tcs.Task;
        }

        public override Task ClearShortLivedTokens(string serviceId)
        {
            // Clears by service id alone, with no token id; completes or faults from
            // EndClearShortLivedTokens.
            var tcs = new TaskCompletionSource<bool>();

            iService.BeginClearShortLivedTokens(serviceId, ptr =>
            {
                try
                {
                    iService.EndClearShortLivedTokens(ptr);
                    tcs.SetResult(true);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            });

            tcs.Task
                .ContinueWith(
                    t => this.Write($"{nameof(ServiceOAuthNetwork)}.ClearTokens", t.Exception.GetBaseException()),
                    TaskContinuationOptions.OnlyOnFaulted);

            return tcs.Task;
        }

        public override Task ClearLongLivedTokens(string serviceId)
        {
            // Clears by service id alone; completes or faults from EndClearLongLivedTokens.
            var tcs = new TaskCompletionSource<bool>();

            iService.BeginClearLongLivedTokens(serviceId, ptr =>
            {
                try
                {
                    iService.EndClearLongLivedTokens(ptr);
                    tcs.SetResult(true);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            });

            tcs.Task
                .ContinueWith(
                    t => this.Write($"{nameof(ServiceOAuthNetwork)}.{nameof(ClearLongLivedTokens)}", t.Exception.GetBaseException()),
                    TaskContinuationOptions.OnlyOnFaulted);

            return tcs.Task;
        }

        public override Task ClearAllTokens(string serviceId)
        {
            // Clears by service id alone; completes or faults from EndClearAllTokens, and a fault
            // is logged before the task is returned.
            var tcs = new TaskCompletionSource<bool>();

            iService.BeginClearAllTokens(serviceId, ptr =>
            {
                try
                {
                    iService.EndClearAllTokens(ptr);
                    tcs.SetResult(true);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            });

            tcs.Task
                .ContinueWith(
                    t => this.Write($"{nameof(ServiceOAuthNetwork)}.{nameof(ClearAllTokens)}", t.Exception.GetBaseException()),
                    TaskContinuationOptions.OnlyOnFaulted);

            return tcs.Task;
        }

        private void UpdateServiceStatusInternal(IServiceStatus newStatus)
        {
            // The comparison runs on Device.Network and only while the service is not disposed, so
            // watchableUpdateId is read in the same place it is written.
            Device.Network.ScheduleWhenNotDisposed(disposeHandler, () =>
            {
                var aLastObservedUpdateId = watchableUpdateId.Value;
                var aFetchedUpdateId = newStatus.UpdateId;

                // Equal ids are accepted: with a last observed id of 7, a fetched status with id 7
                // or 8 is applied, while one with id 6 is logged and dropped.
                if (aFetchedUpdateId >= aLastObservedUpdateId)
                {
                    watchableServiceStatus.Update(newStatus);
                }
                else
                {
                    Write($"OAuth-UpdateServiceState: Fetched {aFetchedUpdateId}, but last observed was {aLastObservedUpdateId}. Ignoring update.");
                }
            });
        }
    }

    /// <summary>
    /// Every operation throws NotSupportedException, so only the state inherited from ServiceOAuth
    /// is usable on this mock.
    /// </summary>
    internal class ServiceOAuthMock : ServiceOAuth, IMockable
    {
        public ServiceOAuthMock(IInjectorDevice aDevice, string aPublicKey, ILog aLog)
            : base(aDevice, aLog)
        {
        }

        /// <summary>
        /// Execute throws as well, so any command sent to the mock fails immediately.
        /// </summary>
        public override void Execute(IEnumerable<string> aValue) { throw new NotSupportedException(); }

        public override Task SetToken(string serviceId, string tokenId, string refreshToken, bool isLongLived) { throw new NotSupportedException(); }

        public override Task ClearToken(string serviceId, string tokenId) { throw new NotSupportedException(); }

        public override Task ClearShortLivedToken(string serviceId, string tokenId) { throw new NotSupportedException(); }

        public override Task ClearLongLivedToken(string serviceId, string tokenId) { throw new NotSupportedException(); }

        public override Task ClearShortLivedTokens(string serviceId) { throw new NotSupportedException(); }

        public override Task ClearLongLivedTokens(string serviceId) { throw new NotSupportedException(); }

        public override Task<IServiceStatus> GetServiceStatus() { throw new NotSupportedException(); }

        public override Task ClearAllTokens(string serviceId) { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Each member reads or calls the same member on the wrapped service, with no state of its own.
    /// </summary>
    public class ProxyOAuth : Proxy<ServiceOAuth>, IProxyOAuth, IProxy, IDisposable
    {
        public ProxyOAuth(ServiceOAuth aService, IDevice aDevice)
            : base(aService, aDevice)
        {
        }

        #region IProxyOAuth Members
        public IEnumerable<string> SupportedServiceIds => service.SupportedServiceIds;

        public IWatchable<uint> UpdateId => service.UpdateId;

        public IWatchable<string> PublicKey => service.PublicKey;

        public IWatchable<IServiceStatus> ServiceStatus => service.ServiceStatus;

        public Task<IServiceStatus> GetServiceStatus() { return service.GetServiceStatus(); }

        public Task SetToken(string serviceId, string tokenId, string token, bool isLongLived) { return service.SetToken(serviceId, tokenId, token, isLongLived); }

        public Task ClearToken(string serviceId, string tokenId) { return service.ClearToken(serviceId, tokenId); }

        public Task ClearShortLivedToken(string serviceId, string tokenId) { return service.ClearShortLivedToken(serviceId, tokenId); }

        public Task ClearLongLivedToken(string serviceId, string tokenId) { return service.ClearLongLivedToken(serviceId, tokenId); }

        public Task ClearShortLivedTokens(string serviceId) { return service.ClearShortLivedTokens(serviceId); }

        public Task ClearLongLivedTokens(string serviceId) { return service.ClearLongLivedTokens(serviceId); }

        public Task ClearAllTokens(string serviceId) { return service.ClearAllTokens(serviceId); }

        #endregion

        /// <summary>
        /// The explicit interface members expose the base Device and Dispose through IProxy and
        /// IDisposable.
        /// </summary>
        IDevice IProxy.Device => base.Device;

        void IDisposable.Dispose() { base.Dispose(); }
    }
}
