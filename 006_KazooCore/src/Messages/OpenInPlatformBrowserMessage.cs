/*
 * Messenger message carrying a URI as an unparsed string for the platform browser.
 */
using System;
using MvvmCross.Plugins.Messenger;

namespace Kazoo.Core.Messages
{
    public class OpenInPlatformBrowserMessage : MvxMessage
    {
        public OpenInPlatformBrowserMessage(object sender, string uri) : base(sender)
        {
            Uri = uri;
        }

        public string Uri { get; set; }
    }
}
