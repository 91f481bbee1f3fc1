using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// In-memory Credentials service. For each service id it was made with it holds a username,
    /// password, enabled flag (on at first), status, data and token; every change raises the
    /// sequence number, so subscribers read the id again. Setting credentials clears the status,
    /// and clearing them clears the status too. Login and ReLogin give the token while a username
    /// and password are held and the status is empty, and fail with the status otherwise. An id
    /// not held fails with IdNotFoundException. Words: set &lt;id&gt; &lt;username&gt;
    /// &lt;password&gt;, status &lt;id&gt; [&lt;message words&gt;], data &lt;id&gt; &lt;data
    /// words&gt;, token &lt;id&gt; &lt;token&gt;.
    /// </summary>
    public class ServiceCredentialsMock : ServiceCredentials
    {
        private readonly Dictionary<string, Entry> iEntries;

        public ServiceCredentialsMock(IInjectorDevice aDevice, IEnumerable<string> aIds, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
            iIds.AddRange(aIds);
            iEntries = iIds.ToDictionary(id => id, id => new Entry());
            iPublicKey.Update("mock");
        }

        /// <summary>
        /// Read at once, on the network thread, so that reads complete in the order asked for.
        /// </summary>
        public override Task<ICredentials> Get(string aId)
        {
            Assert();
            if (!iEntries.TryGetValue(aId, out Entry e))
            {
                return Task.FromException<ICredentials>(new IdNotFoundException());
            }
            return Task.FromResult<ICredentials>(new Credentials(true, e.Username, e.Password.Length > 0, e.Enabled, e.Status, e.Data));
        }

        public override Task Set(string aId, string aUsername, string aPassword) => Start(() => Apply(aId, e => e.Set(aUsername, aPassword)));
        public override Task Clear(string aId) => Start(() => Apply(aId, e => e.Set(string.Empty, string.Empty)));
        public override Task SetEnabled(string aId, bool aEnabled) => Start(() => Apply(aId, e => e.Enabled = aEnabled));
        public override Task<string> Login(string aId) => Run(aId, Token);
        public override Task<string> ReLogin(string aId, string aToken) => Run(aId, Token);
        public override void Create(string aId, Action<ICredentialsSubscription> aCallback) => Create(aId, aCallback, AddTask);

        private static string Token(Entry aEntry)
        {
            if (aEntry.Username.Length == 0 || aEntry.Password.Length == 0 || aEntry.Status.Length > 0)
            {
                throw new InvalidOperationException(aEntry.Status.Length > 0 ? aEntry.Status : "No credentials");
            }
            return aEntry.Token;
        }

        private Task<T> Run<T>(string aId, Func<Entry, T> aRead)
        {
            T result = default(T);
            return Start(() => result = aRead(Find(aId))).ContinueWith(t => t.Status == TaskStatus.RanToCompletion ? result : throw t.Exception.InnerException);
        }

        private Entry Find(string aId)
        {
            Entry entry;
            if (!iEntries.TryGetValue(aId, out entry))
            {
                throw new IdNotFoundException();
            }
            return entry;
        }

        private void Apply(string aId, Action<Entry> aChange)
        {
            aChange(Find(aId));
            iSequenceNumber.Update(iSequenceNumber.Value + 1);
        }

        public override void Execute(IEnumerable<string> aValue)
        {
            string[] words = aValue.ToArray();
            string rest = string.Join(" ", words.Skip(2));
            switch (words[0].ToLowerInvariant())
            {
                case "set":
                    Apply(words[1], e => e.Set(words[2], words[3]));
                    break;
                case "status":
                    Apply(words[1], e => e.Status = rest);
                    break;
                case "data":
                    Apply(words[1], e => e.Data = rest);
                    break;
                case "token":
                    Apply(words[1], e => e.Token = words[2]);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        private class Entry
        {
            public string Username = string.Empty;
            public string Password = string.Empty;
            public bool Enabled = true;
            public string Status = string.Empty;
            public string Data = string.Empty;
            public string Token = string.Empty;

            public void Set(string aUsername, string aPassword)
            {
                Username = aUsername;
                Password = aPassword;
                Status = string.Empty;
            }
        }
    }
}
