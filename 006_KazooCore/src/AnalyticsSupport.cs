/*
 * Base class for analytics back ends. Public calls pass through the Enabled and SendCrashes
 * switches and reach the protected On* hooks, which do nothing here and are meant to be
 * overridden. Track forwards only while Enabled, ReportException forwards only while SendCrashes,
 * and a change to either switch is itself tracked. Initialise marks the object initialised, stores
 * the install id, runs OnInitialise and then tracks an "initialise" event, which is dropped if
 * analytics is off.
 */
using System;
using System.Collections.Generic;

namespace Kazoo.Core
{
    public class AnalyticsSupport : IAnalyticsSupport
    {
        private bool sendCrashes;
        private bool enabled;

        protected bool initialised;
        protected string installId = null;

        public virtual bool Enabled { 
            get
            {
                return this.enabled;
            }
            set
            {
                // The event is sent before the field changes. So turning analytics off is reported
                // while it is still on, and turning it on from off is not reported, because Track
                // drops it.
                if(this.initialised)
                {
                    if(this.Enabled)
                    {
                        this.Track("setenabled", new Dictionary<string, string>{{"Enabled", value.ToString()}});
                    } 
                }
                this.enabled = value;
                this.OnSetEnabled(value);
            }
        }

        public virtual bool SendCrashes
        { 
            get
            {
                return this.sendCrashes;
            }
            set
            {
                if(this.Enabled)
                {
                    this.Track("setsendcrashes", new Dictionary<string, string>{{"Enabled", value.ToString()}});
                }
                this.sendCrashes = value;
            }
        }

        public void Initialise(string installId)
        {
            this.initialised = true;
            this.installId = installId;
            this.OnInitialise(installId);
            this.Track("initialise", new Dictionary<string, string>{{"InstallId", installId}});
        }

        public void ReportException(Exception ex, IDictionary<string, string> additionalInfo)
        {
            if(this.SendCrashes)
            {
                this.OnReportException(ex, additionalInfo);
            }
        }

        public void Track(string key, IDictionary<string, string> data)
        {
            if(this.Enabled)
            {
                this.OnTrack(key, data);
            }
        }

        protected virtual void OnSetEnabled(bool enabled) { }
        protected virtual void OnInitialise(string installId) { }
        protected virtual void OnTrack(string key, IDictionary<string, string> data) { }
        protected virtual void OnReportException(Exception ex, IDictionary<string, string> additionalInfo) { }
    }
}
