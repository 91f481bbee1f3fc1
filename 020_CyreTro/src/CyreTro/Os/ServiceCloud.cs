/*
 * Models a device's cloud-association service: ServiceCloud holds four watchables (association
 * status, connected, public key, account id) and the last challenge response, and hands callers a
 * ProxyCloud. ServiceCloudNetwork backs it with a network control-point proxy. Its property-change
 * callbacks read the new value and schedule an update of the matching watchable on Device.Network,
 * but only while subscribed, and a subscription completes when the proxy's initial event arrives.
 * SetAssociated sends the token with a fresh random AES key and IV, each RSA-encrypted with the
 * device's public key, and both remote calls are turned into Tasks through TaskCompletionSource.
 * ServiceCloudMock changes the association status locally, either from SetAssociated or from a
 * text command.
 */
using CyreTro.Os.App;
using meldaTo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace CyreTro.Os
{
    /// <summary>
    /// Raised by the encrypt helpers, carrying whatever exception the underlying RSA or AES call
    /// threw as its inner exception.
    /// </summary>
    public class EncryptFailed : Exception
    {
        internal EncryptFailed(string aMessage, Exception aInnerException)
            : base(aMessage, aInnerException)
        {
        }
    }

    /// <summary>
    /// Random subclass whose every value comes from a cryptographic RandomNumberGenerator, so it
    /// can be passed to code that takes a Random.
    /// </summary>
    internal sealed class SecureRandom : Random
    {
        private readonly RandomNumberGenerator generator = RandomNumberGenerator.Create();

        protected override double Sample()
        {
            var bytes = new byte[8];
            generator.GetBytes(bytes);
            // Keeps the top 53 of 64 random bits, the precision of a double, and divides by 2^53,
            // giving a value in [0, 1); the largest result is (2^53 - 1) / 2^53, so 1 is never
            // reached.
            return (BitConverter.ToUInt64(bytes, 0) >> 11) / (double)(1UL << 53);
        }

        public override int Next() { return (int)(Sample() * int.MaxValue); }
        public override int Next(int maxValue) { return (int)(Sample() * maxValue); }
        /// <summary>
        /// The span is computed in long so extreme bounds cannot overflow: for minValue
        /// int.MinValue and maxValue int.MaxValue the span is 4294967295, and a sample of 0.5 gives
        /// -2147483648 + 2147483647 = -1.
        /// </summary>
        public override int Next(int minValue, int maxValue) { return (int)(minValue + (long)(Sample() * ((long)maxValue - minValue))); }
        public override double NextDouble() { return Sample(); }
        /// <summary>
        /// Fills the buffer directly from the generator rather than going through Sample.
        /// </summary>
        public override void NextBytes(byte[] buffer) { generator.GetBytes(buffer); }
    }

    public abstract class ServiceCloud : Service
    {
        protected Watchable<bool> watchableConnected;
        protected Watchable<string> watchableAccountId;
        protected Watchable<string> watchablePublicKey;
        protected Watchable<string> watchableAssociationStatus;
        /// <summary>
        /// Set by ServiceCloudNetwork.GetChallengeResponse when its remote call ends; callers read
        /// it through ChallengeResponse after that task completes.
        /// </summary>
        protected string challengeResponse;

        public IWatchable<string> AssociationStatus { get { return watchableAssociationStatus; } }
        public IWatchable<bool> Connected { get { return watchableConnected; } }
        public IWatchable<string> AccountId { get { return watchableAccountId; } }

        public string ChallengeResponse { get { return challengeResponse; } }
        public abstract Task SetAssociated(string aToken, bool aAssociated);
        public abstract Task GetChallengeResponse(string aChallenge);

        /// <summary>
        /// Each watchable starts at a neutral default, either an empty string or false, so watchers
        /// see a value before any device event arrives.
        /// </summary>
        protected ServiceCloud(IInjectorDevice aDevice, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
            watchableAssociationStatus = new Watchable<string>(aDevice.Network, "associationStatus", string.Empty);
            watchableConnected = new Watchable<bool>(aDevice.Network, "connected", false);
            watchablePublicKey = new Watchable<string>(Device.Network, "publicKey", string.Empty);
            watchableAccountId = new Watchable<string>(Device.Network, "accountId", string.Empty);
        }

        public override void Dispose()
        {
            base.Dispose();

            watchableAssociationStatus.Dispose();
            watchableAssociationStatus = null;
            watchablePublicKey.Dispose();
            watchablePublicKey = null;
            watchableConnected.Dispose();
            watchableConnected = null;
            watchableAccountId.Dispose();
            watchableAccountId = null;
        }

        /// <summary>
        /// Each call builds a new ProxyCloud bound to this service and the requesting device.
        /// </summary>
        public override IProxy OnCreate(IDevice aDevice)
        {
            return (new ProxyCloud(this, aDevice));
        }

        /// <summary>
        /// Any exception from the RSA helper reaches callers as EncryptFailed, with the original
        /// kept as its inner exception.
        /// </summary>
        protected static byte[] Encrypt(string aPublicKey, string aClearText)
        {
            try {
                return (EncryptionHelpers.RsaEncryptString(aPublicKey, aClearText));
            }
            catch (Exception e) {
                throw new EncryptFailed("Encryption failed", e);
            }
        }

        /// <summary>
        /// The clear text goes through PrefixContentLength first, and the prefixed string is what
        /// AES encrypts; any failure becomes EncryptFailed.
        /// </summary>
        protected static byte[] AesEncryptWithContentLength(string aPrivateKey, string aIv, string aClearText)
        {
            try {
                return (EncryptionHelpers.AesEncryptString(aPrivateKey, aIv, EncryptionHelpers.PrefixContentLength(aClearText)));
            }
            catch (Exception e) {
                throw new EncryptFailed("Encryption failed", e);
            }
        }
    }

    public sealed class ServiceCloudNetwork : ServiceCloud
    {
        /// <summary>
        /// Gates watchable updates: it is set in OnSubscribe, cleared in OnUnsubscribe and checked
        /// by every scheduled property update, so changes that arrive while unsubscribed are
        /// dropped.
        /// </summary>
        private bool isSubscribed;
        /// <summary>
        /// Completed by HandleInitialEvent, cancelled by OnCancelSubscribe and cleared by
        /// OnUnsubscribe; it is non-null only between subscribe and unsubscribe.
        /// </summary>
        private TaskCompletionSource<bool> subscribedSource;
        private Net.ControlPoint.Proxies.ICpProxyPeldevioCoUkCloud2 service;

        public ServiceCloudNetwork(IInjectorDevice device, Net.ControlPoint.Proxies.ICpProxyPeldevioCoUkCloud2 service, meldaTo.ILog log)
            : base(device, log)
        {
            this.service = service;

            // All five callbacks are wired before any subscription, so the initial event and every
            // later property change reach this object.
            this.service.SetPropertyAssociationStatusChanged(HandleAssociationStatusChanged);
            this.service.SetPropertyConnectedChanged(HandleConnectedChanged);
            this.service.SetPropertyPublicKeyChanged(HandlePublicKeyChanged);
            this.service.SetPropertyAccountIdChanged(HandleAccountIdChanged);
            this.service.SetPropertyInitialEvent(HandleInitialEvent);
        }

        /// <summary>
        /// The base disposal runs before the control-point proxy is disposed and nulled;
        /// OnUnsubscribe checks for that null.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            service.Dispose();
            service = null;
        }

        protected override Task OnSubscribe()
        {
            // Subscribing twice without an unsubscribe in between trips this assertion, because
            // the pending source would otherwise be replaced.
            Do.Assert(subscribedSource == null);
            subscribedSource = new TaskCompletionSource<bool>();

            service.Subscribe();
            isSubscribed = true;
            // The returned task stays pending until the proxy raises its initial event.
            return subscribedSource.Task;
        }

        protected override void OnCancelSubscribe()
        {
            // TrySetCanceled does nothing harmful if the initial event has already completed the
            // task.
            if (subscribedSource != null) {
                subscribedSource.TrySetCanceled();
            }
        }

        private void HandleInitialEvent()
        {
            disposeHandler.WhenNotDisposed(() =>
            {
                // SetResult throws on a source that is already complete, so a subscription
                // cancelled before the initial event arrives is left cancelled.
                if (!subscribedSource.Task.IsCanceled) {
                    subscribedSource.SetResult(true);
                }
            }
            );
        }

        protected override void OnUnsubscribe()
        {
            // service is null after Dispose, and in that case only the local state is reset.
            if (service != null) {
                service.Unsubscribe();
            }

            subscribedSource = null;
            isSubscribed = false;
        }

        public override Task SetAssociated(string aToken, bool aAssociated)
        {
            var taskSource = new TaskCompletionSource<bool>();

            // The key and IV are new on every call, 16 random characters each, drawn from the
            // cryptographic generator.
            var random = new SecureRandom();
            var key = EncryptionHelpers.GenerateRandomString(16, random);
            var iv = EncryptionHelpers.GenerateRandomString(16, random);

            // The public key is read straight from the proxy at call time rather than from
            // watchablePublicKey, which is only updated while subscribed.
            var privateKey = Encrypt(service.PropertyPublicKey(), key);
            var initVector = Encrypt(service.PropertyPublicKey(), iv);

            // The token itself is AES-encrypted with the clear key and IV, and only their
            // RSA-encrypted forms are sent alongside it.
            var tokenEncrypted = AesEncryptWithContentLength(key, iv, aToken);

            // The completion callback ends the remote call and passes its outcome into taskSource,
            // either success or the exception thrown.
            service.BeginSetAssociated(privateKey, initVector, tokenEncrypted, aAssociated, ptr =>
                {
                    try
                    {
                        service.EndSetAssociated(ptr);
                        taskSource.SetResult(true);
                    }
                    catch(Exception e)
                    {
                        taskSource.SetException(e);
                    }
                }
                );

            // Faults are logged here and also returned, so a caller that never observes the task
            // still leaves a log entry.
            taskSource.Task.ContinueWith(t => { this.Write("ServiceCloudNetwork.SetAssociated", t.Exception); }, 
                TaskContinuationOptions.OnlyOnFaulted);

            return taskSource.Task;
        }

        public override Task GetChallengeResponse(string aChallenge)
        {
            var taskSource = new TaskCompletionSource<bool>();

            service.BeginGetChallengeResponse(aChallenge, ptr =>
                {
                    try
                    {
                        // The out parameter writes challengeResponse before the task completes, so
                        // the value is in place when awaiters resume.
                        service.EndGetChallengeResponse(ptr, out challengeResponse);
                        taskSource.SetResult(true);
                    }
                    catch(Exception e)
                    {
                        taskSource.SetException(e);
                    }
                }
                );

            taskSource.Task.ContinueWith(t => { this.Write("ServiceCloudNetwork.GetChallengeResponse", t.Exception); },
                TaskContinuationOptions.OnlyOnFaulted);

            return taskSource.Task;
        }

        /// <summary>
        /// Reads the property inside the callback, then defers the watchable update onto
        /// Device.Network. The update is skipped if the service was disposed or unsubscribed in
        /// between, and the other three handlers follow the same pattern.
        /// </summary>
        void HandleAssociationStatusChanged()
        {
            disposeHandler.WhenNotDisposed(() =>
            {
                var associationStatus = service.PropertyAssociationStatus();
                Device.Network.ScheduleWhenNotDisposed(disposeHandler, () =>
                {
                    if (isSubscribed)
                    {
                        watchableAssociationStatus.Update(associationStatus);
                    }
                }
                );
            }
            );
        }

        void HandleConnectedChanged()
        {
            disposeHandler.WhenNotDisposed(() =>
            {
                var connected = service.PropertyConnected();
                Device.Network.ScheduleWhenNotDisposed(disposeHandler, () =>
                {
                    if (isSubscribed)
                    {
                        watchableConnected.Update(connected);
                    }
                }
                );
            }
            );
        }

        /// <summary>
        /// The public key is mirrored here for watchers only; SetAssociated reads it from the proxy
        /// directly.
        /// </summary>
        void HandlePublicKeyChanged()
        {
            disposeHandler.WhenNotDisposed(() =>
            {
                var publicKey = service.PropertyPublicKey();
                Device.Network.ScheduleWhenNotDisposed(disposeHandler, () =>
                {
                    if (isSubscribed)
                    {
                        watchablePublicKey.Update(publicKey);
                    }
                }
                );
            }
            );
        }

        void HandleAccountIdChanged()
        {
            disposeHandler.WhenNotDisposed(() =>
            {
                var accountId = service.PropertyAccountId();
                Device.Network.ScheduleWhenNotDisposed(disposeHandler, () =>
                {
                    if (isSubscribed)
                    {
                        watchableAccountId.Update(accountId);
                    }
                }
                );
            }
            );
        }
    }

    /// <summary>
    /// Mock implementation that drives the ServiceCloud watchables without a network; state changes
    /// come only from SetAssociated or from Execute commands.
    /// </summary>
    internal class ServiceCloudMock : ServiceCloud, IMockable
    {
        /// <summary>
        /// The association status watchable starts from the given string, which is not checked
        /// against EAssociationState.
        /// </summary>
        public ServiceCloudMock(IInjectorDevice aDevice, string aAssociationStatus, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
            watchableAssociationStatus.Update(aAssociationStatus);
        }

        public override Task GetChallengeResponse(string aChallenge)
        {
            // Completes at once with an empty string and leaves challengeResponse unchanged.
            var task = Task<string>.Factory.StartNew(() => { return string.Empty; });

            return task;
        }

        public override Task SetAssociated(string aToken, bool aAssociated)
        {
            // Associating moves straight to Associated, while disassociating reports Associating
            // rather than NotAssociated.
            return (Start(() =>
            {
                var status = EAssociationState.NotAssociated.ToString();
                if (aAssociated)
                {
                    status = EAssociationState.Associated.ToString();
                }
                else
                {
                    status = EAssociationState.Associating.ToString();
                }
                watchableAssociationStatus.Update(status);
            }
            ));
        }

        /// <summary>
        /// Expects a command name followed by its arguments, with the name matched
        /// case-insensitively: ["AssociationStatus", "Associated"] lower-cases to associationstatus
        /// and sets the status to Associated. Any other name throws NotSupportedException, and an
        /// empty sequence or a missing argument makes First throw.
        /// </summary>
        public override void Execute(IEnumerable<string> aCommand)
        {
            var command = aCommand.First().ToLowerInvariant();
            if (command == "associationstatus")
            {
                var args = aCommand.Skip(1);
                watchableAssociationStatus.Update(args.First());
            }
            else
            {
                throw new NotSupportedException();
            }
        }
    }
}
