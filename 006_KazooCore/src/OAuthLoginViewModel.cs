/*
 * Drives an OAuth login screen for the streaming service named by the navigation parameters'
 * ServiceId. The login URL and cookie domains are looked up from that service's OAuth handler on
 * every read, and the title comes from a fixed mapping. The view passes each URI it reaches to
 * Finish. Once the handler parses one as a successful redirect, the view model closes itself.
 * After Dispose, Finish stops checking and returns false.
 */
using System;
using System.Collections.Generic;

namespace Kazoo.Core
{
    using JetBrains.Annotations;

    using Kazoo.Core.Models;
    using Kazoo.Core.ViewModels.Types;

    using MvvmCross.Core.ViewModels;

    using CyreTro.Os.App;

    public class OAuthLoginViewModel : NavigableViewModel<StreamingServiceNavigationParameters>, IOAuthLoginViewModel, IDisposable
    {
        private bool disposed;

        public OAuthLoginViewModel([NotNull] IModel aModel)
            : base(aModel)
        {
            this.CommandClose = new MvxCommand(() => this.Close(this));
        }

        public override bool IsRoot => true;

        public string LoginButtonIcon { get; } = string.Empty;

        public string LoginUrl => this.GetLoginUrl();
        
        public string LoginTitle => this.GetLoginTitle();
        
        public IEnumerable<string> CookieDomains => this.GetCookieDomains();
        
        public IMvxCommand CommandClose { get; }

        public bool Finish(Uri uri)
        {
            return this.DoCheckFinish(uri);
        }

        private string GetLoginUrl()
        {
            var streamingService = this.Model.GetStreamingServiceFor(this.Parameters.ServiceId);
            return streamingService.OAuthHandler.GetLoginUrl();
        }

        private string GetLoginTitle()
        {
            var serviceName = default(string);

            // Only "tidalhifi.com" is mapped, which gives "Login with TIDAL". Any other id throws,
            // so LoginTitle must not be read for other services.
            switch (this.Parameters.ServiceId)
            {
                case "tidalhifi.com":
                    serviceName = "TIDAL";
                    break;
                default:
                    throw new Exception("Unknown service...");
            }

            return $"Login with {serviceName}";
        }

        private IEnumerable<string> GetCookieDomains()
        {
            var streamingService = this.Model.GetStreamingServiceFor(this.Parameters.ServiceId);
            return streamingService.OAuthHandler.CookieDomains;
        }

        private bool DoCheckFinish(Uri uri)
        {
            // Once disposed, every URI counts as not finished and the handler is not consulted.
            if (this.disposed)
            {
                return false;
            }

            var streamingService = this.Model.GetStreamingServiceFor(this.Parameters.ServiceId);
            var finished = streamingService.OAuthHandler.TryParseRedirectUrl(uri).Success;

            // The view model closes only on a successful parse. Any other URI leaves the screen
            // open and returns false.
            if (finished)
            {
                this.Close();
            }

            return finished;
        }
        
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing || this.disposed)
            {
                return;
            }

            this.disposed = true;
        }
    }
}
