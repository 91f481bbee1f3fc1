using System;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A live view of one service's credentials; disposing it ends the subscription.
    /// </summary>
    public interface ICredentialsSubscription : IDisposable
    {
        ECredentialsType Type { get; }
        IWatchable<ICredentials> Credentials { get; }
        Task Clear();
    }
}
