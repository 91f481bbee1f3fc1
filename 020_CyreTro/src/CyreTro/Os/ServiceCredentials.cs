/*
 * Shares one credentials record per id across any number of subscribers. ServiceCredentials keeps
 * a lazily built CredentialsSubscriptionFactory per id, and each Create hands back a lightweight
 * CredentialsSubscription whose Dispose lowers the factory's reference count. The factory watches
 * the service's sequence number and public key: a sequence change while subscribed starts a fresh
 * Get, whose result is compared field by field with the cached value. Values are published only
 * once the public key is non-empty, and the first non-empty key publishes whatever value is
 * already cached. Set, Clear, SetEnabled, Login and ReLogin go through the factory to the abstract
 * ServiceCredentials members with the factory's id, and Login caches its token until the last
 * subscriber leaves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyreTro.Os.App;
using meldaTo;

namespace CyreTro.Os
{
    class CredentialsSubscriptionFactory : ICredentialsSubscriptionFactory, IWatcher<uint>, IWatcher<string>
    {
        private readonly meldaTo.ILog log;
        private readonly string iId;
        private readonly ServiceCredentials iService;
        private readonly Watchable<ICredentials> iCredentials;
        /// <summary>
        /// Receives every Get continuation the factory starts; what happens to those tasks is
        /// decided by the caller of ServiceCredentials.Create.
        /// </summary>
        private readonly Action<Task> iAction;
        /// <summary>
        /// Number of live CredentialsSubscription handles; the first one triggers the initial fetch
        /// and the last one drops the cached token.
        /// </summary>
        private uint iRefCount;
        /// <summary>
        /// Last credentials seen; it starts as the inactive default and is replaced only when a
        /// fetched value differs in at least one field.
        /// </summary>
        private IPasswordCredentials iValue;
        /// <summary>
        /// True while the service public key is non-empty; until then, fetched values are cached
        /// but not published.
        /// </summary>
        private bool iKeyCreated;
        /// <summary>
        /// Login token kept for reuse; null means the next Login asks the service.
        /// </summary>
        private string iToken;

        public CredentialsSubscriptionFactory(string aId, meldaTo.ILog log, ServiceCredentials aService, Action<Task> aAction)
        {
            iId = aId;
            this.log = log;
            iService = aService;
            iAction = aAction;
            iRefCount = 0;
            iKeyCreated = false;
            iValue = new Credentials();
            // The watchable is created on the service and starts with the inactive default, so
            // watchers see Active false until a real value arrives.
            iCredentials = new Watchable<ICredentials>(aService, "credentials", iValue);

            // Watching both properties routes their changes to the uint and string ItemUpdate
            // overloads below.
            iService.PublicKey.AddWatcher(this);
            iService.SequenceNumber.AddWatcher(this);
        }

        public void Dispose()
        {
            iService.Assert();
            iService.PublicKey.RemoveWatcher(this);
            iService.SequenceNumber.RemoveWatcher(this);
            iCredentials.Dispose();
            // The reference-count check is deferred onto the service's schedule instead of being
            // asserted inline.
            iService.Schedule(() => { Do.Assert(iRefCount == 0); });
        }

        public void Create(Action<ICredentialsSubscription> aCallback)
        {
            iService.Assert();
            // Only the first subscriber fetches; later ones share the watchable already in place.
            if (iRefCount == 0) {
                if (iService.Ids.Contains(iId)) {
                    // Scheduled as each read completes, so reads land in order and a stale one
                    // cannot overwrite a newer value.
                    iAction(iService.Get(iId).ContinueWith(t => {
                        iService.Schedule(() => {
                            try {
                                // A faulted Get makes t.Result throw, and a result that is not
                                // IPasswordCredentials leaves c null; both end in the catch, where
                                // they are only logged and the cached value stays as it was.
                                var c = t.Result as IPasswordCredentials;
                                if (iValue.Active != c.Active || iValue.Available != c.Available || iValue.Data != c.Data || iValue.Enabled != c.Enabled ||
                                    iValue.Password != c.Password || iValue.Status != c.Status || iValue.Username != c.Username) {
                                    iValue = c;
                                    if (iKeyCreated) {
                                        iCredentials.Update(iValue);
                                    }
                                }
                            }
                            catch (Exception e) {
                                log.With("CredentialsSubscriptionFactory", "Create").Write("Failed to process change in credentials values.", e);
                            }
                        });
                    }, TaskContinuationOptions.ExecuteSynchronously));
                } else {
                    // For an id the service does not list, this record is published at once
                    // regardless of iKeyCreated, and the six-argument constructor marks it Active.
                    iCredentials.Update(new Credentials(false, string.Empty, false, false, string.Empty, string.Empty));
                }
            }
            // The count rises even for an unlisted id, so every handle handed out must be disposed
            // exactly once.
            iRefCount++;
            aCallback(new CredentialsSubscription(this));
        }

        public void Unsubscribe()
        {
            iService.Assert();
            // Disposing more handles than were created trips this assertion.
            Do.Assert(iRefCount != 0);
            iRefCount--;
            if (iRefCount == 0) {
                // Dropping the token when no subscribers remain means the next Login goes back to
                // the service.
                iToken = null;
            }
        }

        public IWatchable<ICredentials> Credentials
        {
            get
            {
                return iCredentials;
            }
        }

        public Task Set(string aUsername, string aPassword)
        {
            return iService.Set(iId, aUsername, aPassword);
        }

        public Task Clear()
        {
            return iService.Clear(iId);
        }

        public Task SetEnabled(bool aEnabled)
        {
            return iService.SetEnabled(iId, aEnabled);
        }

        public Task<string> Login()
        {
            Task<string> task;

            // A cached token is returned immediately without contacting the service.
            if (iToken != null) {
                task = Task.FromResult(iToken);
            }
            else {
                task = iService.Login(iId).ContinueWith(t =>
                    { // Should not need to schedule to network thread but ensures no chance of race on iRefCount, iValue, etc
                        // The token is stored only when the scheduled action runs, so a Login in
                        // between still calls the service. A faulted login reaches t.Result, which
                        // rethrows, so the returned task faults too.
                        if (!t.IsFaulted) {
                            iService.Schedule(() =>
                                {
                                    iToken = t.Result;
                                });
                        }
                        return t.Result;
                    }
                );
            }

            // Faults are written to the service log as well as passed on to the caller.
            task.ContinueWith(t => { iService.Write("Unobserved exception: ", t.Exception); }, TaskContinuationOptions.OnlyOnFaulted);

            return task;
        }

        public Task<string> ReLogin()
        {
            // Sends the current cached token, which may be null, and replaces it with the token
            // the service returns.
            return iService.ReLogin(iId, iToken).ContinueWith(t =>
                {
                    if (!t.IsFaulted) {
                        iService.Schedule(() =>
                        {
                            iToken = t.Result;
                        });
                    }
                    return t.Result;
                }
            );
        }

        public void ItemOpen(string aId, uint aValue)
        {
        }

        public void ItemUpdate(string aId, uint aValue, uint aPrevious)
        {
            // Sequence-number changes are ignored while nobody is subscribed, and also for ids the
            // service does not list.
            if (iRefCount != 0) {
                if (iService.Ids.Contains(iId)) {
                    // Scheduled as each read completes, so reads land in order and a stale one
                    // cannot overwrite a newer value.
                    iAction(iService.Get(iId).ContinueWith(t => {
                        iService.Schedule(() => {
                            try {
                                var c = t.Result as IPasswordCredentials;
                                if (iValue.Active != c.Active || iValue.Available != c.Available || iValue.Data != c.Data || iValue.Enabled != c.Enabled ||
                                    iValue.Password != c.Password || iValue.Status != c.Status || iValue.Username != c.Username) {
                                    iValue = c;
                                    if (iKeyCreated) {
                                        iCredentials.Update(iValue);
                                    }
                                }
                            }
                            catch (Exception e) {
                                log.With("CredentialsSubscriptionFactory", "ItemUpdate").Write("Failed to compare credential values.", e);
                            }
                        });
                    }, TaskContinuationOptions.ExecuteSynchronously));
                }
            }
        }

        public void ItemClose(string aId, uint aValue)
        {
        }

        public void ItemOpen(string aId, string aValue)
        {
            // Takes the initial key state from the public key's opening value.
            iKeyCreated = !string.IsNullOrEmpty(aValue);
        }

        public void ItemUpdate(string aId, string aValue, string aPrevious)
        {
            var created = !string.IsNullOrEmpty(aValue);
            // On the change from empty to non-empty, the cached value is published even if
            // unchanged, because fetches made before the key existed were not published.
            if (iKeyCreated == false && created == true) {
                iCredentials.Update(iValue);
            }
            iKeyCreated = created;
        }

        public void ItemClose(string aId, string aValue)
        {
        }
    }

    /// <summary>
    /// Immutable credentials record; the parameterless constructor gives the inactive default, and
    /// the six-argument constructor always sets Active to true.
    /// </summary>
    class Credentials : IPasswordCredentials
    {
        private readonly bool iActive;
        private readonly bool iAvailable;
        private readonly string iUsername;
        private readonly bool iPassword;
        private readonly bool iEnabled;
        private readonly string iStatus;
        private readonly string iData;

        public Credentials()
        {
            iActive = false;
            iAvailable = false;
            iUsername = string.Empty;
            iPassword = false;
            iEnabled = false;
            iStatus = string.Empty;
            iData = string.Empty;
        }

        public Credentials(bool aAvailable, string aUsername, bool aPassword, bool aEnabled, string aStatus, string aData)
        {
            iActive = true;
            iAvailable = aAvailable;
            iUsername = aUsername;
            iPassword = aPassword;
            iEnabled = aEnabled;
            iStatus = aStatus;
            iData = aData;
        }

        public ECredentialsType Type
        {
            get { return ECredentialsType.eUsernamePassword; }
        }

        public bool Active
        {
            get
            {
                return (iActive);
            }
        }

        public bool Available
        {
            get
            {
                return (iAvailable);
            }
        }

        public string Username
        {
            get
            {
                return (iUsername);
            }
        }

        public bool Password
        {
            get
            {
                return (iPassword);
            }
        }

        public bool Enabled
        {
            get
            {
                return (iEnabled);
            }
        }

        public string Status
        {
            get
            {
                return (iStatus);
            }
        }

        public string Data
        {
            get
            {
                return (iData);
            }
        }
    }

    /// <summary>
    /// Fixed subscription whose watchable holds an available-false record; every operation on it
    /// throws NotSupportedException.
    /// </summary>
    class CredentialsSubscriptionNull : ICredentialsSubscription, ICredentialsServiceSubscription
    {
        private readonly Watchable<ICredentials> iCredentials;

        public CredentialsSubscriptionNull(IWatchableThread aThread)
        {
            iCredentials = new Watchable<ICredentials>(aThread, "credentials", new Credentials(false, string.Empty, false, false, string.Empty, string.Empty));
        }

        public void Dispose()
        {
            iCredentials.Dispose();
        }

        public ECredentialsType Type
        {
            get { return ECredentialsType.eUsernamePassword; }
        }

        public IWatchable<ICredentials> Credentials
        {
            get
            {
                return iCredentials;
            }
        }

        public Task Set(string aUsername, string aPassword)
        {
            throw new NotSupportedException();
        }

        public Task Clear()
        {
            throw new NotSupportedException();
        }

        public Task SetEnabled(bool aEnabled)
        {
            throw new NotSupportedException();
        }

        public Task<string> Login()
        {
            throw new NotSupportedException();
        }

        public Task<string> ReLogin()
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Handle given to one subscriber; all handles for an id share the factory's watchable, and
    /// Dispose releases one reference.
    /// </summary>
    class CredentialsSubscription : ICredentialsSubscription, ICredentialsServiceSubscription
    {
        private readonly CredentialsSubscriptionFactory iFactory;

        public CredentialsSubscription(CredentialsSubscriptionFactory aFactory)
        {
            iFactory = aFactory;
        }

        public void Dispose()
        {
            iFactory.Unsubscribe();
        }

        public ECredentialsType Type
        {
            get { return ECredentialsType.eUsernamePassword; }
        }

        public IWatchable<ICredentials> Credentials
        {
            get
            {
                return iFactory.Credentials;
            }
        }

        public Task Set(string aUsername, string aPassword)
        {
            return iFactory.Set(aUsername, aPassword);
        }

        public Task Clear()
        {
            return iFactory.Clear();
        }

        public Task SetEnabled(bool aEnabled)
        {
            return iFactory.SetEnabled(aEnabled);
        }

        public Task<string> Login()
        {
            return iFactory.Login();
        }

        public Task<string> ReLogin()
        {
            return iFactory.ReLogin();
        }
    }

    public abstract class ServiceCredentials : Service
    {
        public class IdNotFoundException : Exception
        {
            internal IdNotFoundException() { }
        }

        protected readonly Watchable<string> iPublicKey;
        protected readonly Watchable<uint> iSequenceNumber;
        /// <summary>
        /// Ids the service reports; factories fetch credentials only for ids in this list.
        /// </summary>
        protected List<string> iIds; // Proxy level
        /// <summary>
        /// One factory per id, created on the first Create and kept until Dispose.
        /// </summary>
        private readonly Dictionary<string, CredentialsSubscriptionFactory> iFactoryLookup; // Service level

        public abstract Task<ICredentials> Get(string aId); // Proxy to service
        public abstract Task Set(string aId, string aUsername, string aPassword); // Proxy to service
        public abstract Task Clear(string aId); // Proxy to service
        public abstract Task SetEnabled(string aId, bool aEnabled); // Proxy to service
        public abstract Task<string> Login(string aId); // Proxy to service
        public abstract Task<string> ReLogin(string aId, string aToken); // Proxy to service
        public abstract void Create(string aId, Action<ICredentialsSubscription> aCallback);

        protected ServiceCredentials(IInjectorDevice aDevice, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
            iIds = new List<string>();
            iFactoryLookup = new Dictionary<string, CredentialsSubscriptionFactory>();
            iPublicKey = new Watchable<string>(aDevice.Network, "publickey", string.Empty); // settable on service
            iSequenceNumber = new Watchable<uint>(aDevice.Network, "sequencenumber", 0);
        }

        /// <summary>
        /// Disposes every factory, which unregisters it from the key and sequence watchables,
        /// before those watchables are disposed themselves.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            foreach (IDisposable d in iFactoryLookup.Values) {
                d.Dispose();
            }
            iFactoryLookup.Clear();
            iIds.Clear();
            iPublicKey.Dispose();
            iSequenceNumber.Dispose();
        }

        public override IProxy OnCreate(IDevice aDevice)
        {
            return (new ProxyCredentials(this, aDevice));
        }

        public IWatchable<string> PublicKey
        {
            get
            {
                return iPublicKey;
            }
        }

        public IWatchable<uint> SequenceNumber
        {
            get
            {
                return iSequenceNumber;
            }
        }

        public IEnumerable<string> Ids
        {
            get
            {
                return iIds;
            }
        }

        /// <summary>
        /// Later calls with the same id reuse the first factory, so an aAction passed on those
        /// calls is ignored for that id.
        /// </summary>
        public void Create(string aId, Action<ICredentialsSubscription> aCallback, Action<Task> aAction)
        {
            CredentialsSubscriptionFactory c;
            if (!iFactoryLookup.TryGetValue(aId, out c)) {
                c = new CredentialsSubscriptionFactory(aId, log, this, aAction);
                iFactoryLookup[aId] = c;
            }
            c.Create(aCallback);
        }

        /// <summary>
        /// Same wrapping as ServiceCloud.Encrypt: any exception from the RSA helper becomes
        /// EncryptFailed.
        /// </summary>
        protected byte[] Encrypt(string aPublicKey, string aClearText)
        {
            try {
                return (EncryptionHelpers.RsaEncryptString(aPublicKey, aClearText));
            }
            catch (Exception e) {
                throw new EncryptFailed("Encryption failed", e);
            }
        }
    }
}
