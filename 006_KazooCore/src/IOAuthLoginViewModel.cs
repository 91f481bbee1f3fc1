/*
 * Drives an OAuth login page: its URL, title, icon and cookie domains, a close command, and
 * Finish, which is given a URI and returns a bool.
 */
using System;
using System.Collections.Generic;
using MvvmCross.Core.ViewModels;

namespace Kazoo.Core
{
    public interface IOAuthLoginViewModel
    {
        string LoginUrl { get; }

        string LoginTitle { get; }

        string LoginButtonIcon { get; }

        IEnumerable<String> CookieDomains { get; }

        IMvxCommand CommandClose { get; }

        bool Finish(Uri url);
    }
}
