/*
 * Contract for a login-backed model: watchable associated devices and auth status, login from a
 * redirect URI, device refresh, logout, and cookie domains to clear.
 */
using System;
using CyreTro.Os.App;
using System.Collections.Generic;
using CyreTro.Os.JalleNex.DeviceAssociation;

namespace Kazoo.Core.Models
{
    public interface IModelJalleNex
    {
        IWatchable<IEnumerable<IAssociatedLocalDevice>> Devices { get; }
        IWatchable<IModelAuthStatus> Status { get; }
        bool Login(Uri uri);
        void Refresh();
        void Logout();
        string[] CookieDomains { get; }
    }
}
