/*
 * Contract for registration: a watchable job and next contact, refresh, and remind-later.
 */
using System;
using CyreTro.Os.App;

namespace garviZo
{
    public interface IRegistration
    {
        IWatchable<Job> Action { get; }
        IWatchable<DateTime> NextContact { get; }
        void Refresh(bool aForceContact, Action<bool> aCallback);
        bool RemindMeLater();
    }
}
