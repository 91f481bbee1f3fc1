/*
 * Messenger message announcing a cloud auth logout, carrying the cookie domains supplied by the
 * sender.
 */
using System.Collections.Generic;
using MvvmCross.Plugins.Messenger;
using CyreTro.Os.App;

namespace Kazoo.Core.Messages
{
    public class CloudAuthLogoutMessage : MvxMessage
    {
        public CloudAuthLogoutMessage(object sender, IEnumerable<string> cookieDomains)
            : base(sender)
        {
            this.CookieDomains = cookieDomains;
        }

        public IEnumerable<string> CookieDomains { get; private set; }
    }
}
