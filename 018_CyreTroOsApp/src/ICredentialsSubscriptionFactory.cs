using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Makes the subscriptions to one credentials id; they share one fetch of its values.
    /// </summary>
    public interface ICredentialsSubscriptionFactory : IDisposable
    {
        void Create(Action<ICredentialsSubscription> aCallback);
    }
}
