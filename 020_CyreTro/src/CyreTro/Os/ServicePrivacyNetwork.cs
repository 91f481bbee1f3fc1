/*
 * Backs the privacy service with a network proxy. Setters serialize the requested details to JSON
 * and send them to the device, while the stored details change only when the proxy reports
 * PolicyDetailsChanged and FetchAndProcessPolicyDetails reads and parses the property. Subscribing
 * returns a task that completes on the proxy's initial event, or is cancelled through
 * OnCancelSubscribe. Stored details are kept across unsubscribe, but the watchables are refreshed
 * only while subscribed. As in the mock, setters fault their task when no details have arrived
 * yet.
 */
using Newtonsoft.Json;

using CyreTro.Net.ControlPoint;
using CyreTro.Net.ControlPoint.Proxies;
using System;
using System.Threading.Tasks;

namespace CyreTro.Os
{
    public class ServicePrivacyNetwork : ServicePrivacy
    {
        /// <summary>
        /// Control point proxy carrying the subscription, the property events and the
        /// SetPolicyDetails action; disposed together with this object.
        /// </summary>
        readonly ICpProxyPeldevioCoUkPrivacy1 service;
        /// <summary>
        /// Last details parsed from the device; null until the first successful fetch, and kept
        /// after unsubscribe.
        /// </summary>
        IPolicyDetails policyDetails;
        /// <summary>
        /// Pending subscription result; set in OnSubscribe, cleared in OnUnsubscribe, completed by
        /// HandleInitialEvent or cancelled by OnCancelSubscribe.
        /// </summary>
        TaskCompletionSource<bool> subscribedSource;
        bool subscribed = false;

        public ServicePrivacyNetwork(IInjectorDevice device, ICpProxyPeldevioCoUkPrivacy1 service, meldaTo.ILog log)
            : base(device, log)
        {
            this.service = service;

            // Handlers are registered once for the object's lifetime; OnSubscribe and
            // OnUnsubscribe only start and stop the subscription.
            service.SetPropertyInitialEvent(HandleInitialEvent);
            service.SetPropertyPolicyDetailsChanged(HandlePolicyDetailsChanged);
        }

        protected override Task OnSubscribe()
        {
            // Only one subscription may be pending or active at a time; OnUnsubscribe clears the
            // source so the next OnSubscribe passes this check.
            App.Do.Assert(subscribedSource == null);
            subscribedSource = new TaskCompletionSource<bool>();

            service.Subscribe();
            subscribed = true;

            // The task is still incomplete when Subscribe returns and waits for
            // HandleInitialEvent.
            return subscribedSource.Task;
        }

        protected override void OnCancelSubscribe()
        {
            if (subscribedSource != null)
            {
                subscribedSource.TrySetCanceled();
            }
        }

        protected override void OnUnsubscribe()
        {
            service?.Unsubscribe();
            subscribed = false;
            subscribedSource = null;
        }

        public override Task SetPolicyAgreed()
        {
            var taskSource = new TaskCompletionSource<bool>();

            if(policyDetails is null)
            {
                taskSource.SetException(new InvalidOperationException("Attempting to agree to a policy for a DS that has not correctly reported it's policy information"));
            }
            else if(!(policyDetails.VersionAgreed < policyDetails.PolicyVersion))
            {
                log.With("ServicePolicyNetwork", "SetPolicyAgreed").Write(
                    "Not setting policy agreed as the version previously agreed was eqaul to, or greater than, the current policy version");
                taskSource.SetResult(false);
            }
            else
            {
                // Records the current policy version as agreed, e.g. agreed 2 with policy 3 sends
                // agreed 3; an agreed version equal to or above the policy version yields false
                // and sends nothing.
                var versionAgreed = policyDetails.PolicyVersion;

                DoSetPolicyDetails(
                    policyVersion: policyDetails.PolicyVersion,
                    agreedPolicyVersion: versionAgreed,
                    analyticsEnabled: policyDetails.AnalyticsEnabled,
                    crashReportingEnabled: policyDetails.CrashReportingEnabled,
                    taskSource: taskSource);
            }

            return taskSource.Task;
        }

        public override Task SetAnalyticsEnabled(bool isEnabled)
        {
            var taskSource = new TaskCompletionSource<bool>();

            if(policyDetails is null)
            {
                taskSource.SetException(new InvalidOperationException("Attempting to set analytics for a DS that has not correctly reported it's policy information"));
            }
            else
            {
                DoSetPolicyDetails(
                    policyVersion: policyDetails.PolicyVersion,
                    agreedPolicyVersion: policyDetails.VersionAgreed,
                    analyticsEnabled: isEnabled,
                    crashReportingEnabled: policyDetails.CrashReportingEnabled,
                    taskSource: taskSource);
            }

            return taskSource.Task;
        }

        public override Task SetCrashReportingEnabled(bool isEnabled)
        {
            var taskSource = new TaskCompletionSource<bool>();

            if(policyDetails is null)
            {
                taskSource.SetException(new InvalidOperationException("Attempting to set crash reporting for a DS that has not correctly reported it's policy information"));
            }
            else
            {
                DoSetPolicyDetails(
                    policyVersion: policyDetails.PolicyVersion,
                    agreedPolicyVersion: policyDetails.VersionAgreed,
                    analyticsEnabled: policyDetails.AnalyticsEnabled,
                    crashReportingEnabled: isEnabled,
                    taskSource: taskSource);
            }

            return taskSource.Task;
        }

        public override Task SetPrivacyConfiguration(uint agreedPolicyVersion, bool crashReportingEnabled, bool analyticsEnabled)
        {
            var taskSource = new TaskCompletionSource<bool>();

            if(policyDetails is null)
            {
                taskSource.SetException(new InvalidOperationException("Attempting to set privacy configuration for a DS that has not correctly reported it's policy information"));
            }
            else
            {
                // The caller's version is sent as given, without the forward-only check
                // SetPolicyAgreed applies.
                DoSetPolicyDetails(
                    policyVersion: policyDetails.PolicyVersion,
                    agreedPolicyVersion: agreedPolicyVersion,
                    analyticsEnabled: analyticsEnabled,
                    crashReportingEnabled: crashReportingEnabled,
                    taskSource: taskSource);
            }

            return taskSource.Task;
        }

        /// <summary>
        /// Unlike the mock, nothing is stored here: policyDetails and the watchables change only
        /// through HandlePolicyDetailsChanged when the device reports new details. The task yields
        /// true once the device call completes, or carries the exception from serializing or from
        /// EndSetPolicyDetails.
        /// </summary>
        void DoSetPolicyDetails(uint policyVersion, uint agreedPolicyVersion, bool analyticsEnabled, bool crashReportingEnabled, TaskCompletionSource<bool> taskSource)
        {
            IPolicyDetails newPolicy = new PolicyDetails
            {
                PolicyVersion = policyVersion,
                VersionAgreed = agreedPolicyVersion,
                AnalyticsEnabled = analyticsEnabled,
                CrashReportingEnabled = crashReportingEnabled
            };

            string body = null;
            try
            {
                body = JsonConvert.SerializeObject(newPolicy);
            }
            catch(Exception e)
            {
                meldaTo.LogExtensions.Write(log.With("ServicePrivacy", "DoSetPolicyInformation"), "Failed to convert given policy information into JSON.", e);
                // Failing the task and returning skips the network call altogether.
                taskSource.SetException(e);
                return;
            }

            service.BeginSetPolicyDetails(
                body,
                (ptr) =>
                {
                    try
                    {
                        // A failed request surfaces as an exception from EndSetPolicyDetails, so
                        // the result is set only after it returns normally.
                        service.EndSetPolicyDetails(ptr);
                        taskSource.SetResult(true);
                    }
                    catch(Exception e)
                    {
                        meldaTo.LogExtensions.Write(log.With("ServicePrivacy", "DoSetPolicyInformation"), "Failed to set privacy information.", e);
                        taskSource.SetException(e);
                    }
                });
        }

        void HandleInitialEvent()
        {
            disposeHandler.WhenNotDisposed(() =>
            {
                // A cancelled task cannot take a result, so SetResult is skipped once
                // OnCancelSubscribe has cancelled it.
                if(!subscribedSource.Task.IsCanceled)
                {
                    subscribedSource.SetResult(true);
                }
            });
        }

        void HandlePolicyDetailsChanged()
            => disposeHandler.WhenNotDisposed(FetchAndProcessPolicyDetails);

        void FetchAndProcessPolicyDetails()
        {
            // Reads the current JSON property value; if ParsePolicyDetails returns null, the
            // stored details and watchables are left as they were.
            var json = service.PropertyPolicyDetails();            
            var fetchedDetails = ParsePolicyDetails(json);
            if (fetchedDetails != null)
            {
                //Regardless of whether we are subscribed, or have just disconnected we still shouldn't throw away policy details
                this.policyDetails = fetchedDetails;

                //Only update our locally stored watchers if we are subscribed, otherwise let them keep showing the last known value
                //as they arguably should stil be accurate.
                if (subscribed)
                {
                    UpdateFromPolicyDetails(fetchedDetails);
                }
            }
        }

        public override void Dispose()
        {
            // The base is disposed first, then the network proxy this object holds.
            base.Dispose();
            service.Dispose();
        }
    }
}
