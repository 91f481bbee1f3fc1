/*
 * Simulates the privacy service in memory, holding one set of policy details that starts from the
 * constructor argument and is replaced whole on each change. Each public setter checks that
 * details exist, builds new values from the current ones plus the changed fields, and hands them
 * to DoSetPolicyDetails. That method stores them and completes the task synchronously. The
 * watchables are refreshed on a change only while the subscribed flag, set in OnSubscribe and
 * cleared in OnUnsubscribe, is true. Execute maps text commands onto the same setters.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyreTro.Os
{
    public sealed class ServicePrivacyMock : ServicePrivacy
    {
        /// <summary>
        /// Latest policy details; null only if the constructor was given null, and then every
        /// setter faults its task instead of changing anything.
        /// </summary>
        IPolicyDetails currentDetails;
        /// <summary>
        /// True between OnSubscribe and OnUnsubscribe; decides whether DoSetPolicyDetails refreshes
        /// the watchables.
        /// </summary>
        bool subscribed = false;

        public ServicePrivacyMock(IInjectorDevice device, IPolicyDetails policyDetails, meldaTo.ILog log)
            : base(device, log)
        {
            this.currentDetails = policyDetails;
            // Applied here whether or not anything is subscribed, unlike later changes, which
            // refresh the watchables only while subscribed.
            UpdateFromPolicyDetails(currentDetails);
        }

        protected override Task OnSubscribe()
        {
            subscribed = true;
            return base.OnSubscribe();
        }

        protected override void OnUnsubscribe()
        {
            subscribed = false;
            base.OnUnsubscribe();
        }

        public override Task SetPolicyAgreed()
        {
            var taskSource = new TaskCompletionSource<bool>();

            if(currentDetails is null)
            {
                taskSource.SetException(new InvalidOperationException("Attempting to agree to a policy for a DS that has not correctly reported it's policy information"));
            }
            else if(!(currentDetails.VersionAgreed < currentDetails.PolicyVersion))
            {
                // Agreement only moves forward: with VersionAgreed 3 and PolicyVersion 3 nothing
                // changes and the task yields false, while VersionAgreed 2 and PolicyVersion 3
                // takes the else branch and records 3 as agreed.
                log.With("ServicePolicyMock", "SetPolicyAgreed").Write(
                    "Not setting policy agreed as the version previously agreed was eqaul to, or greater than, the current policy version");
                taskSource.SetResult(false);
            }
            else
            {
                // The agreed version becomes the current policy version, and the other three
                // fields are carried over unchanged.
                var versionAgreed = currentDetails.PolicyVersion;

                DoSetPolicyDetails(
                    policyVersion: currentDetails.PolicyVersion,
                    agreedPolicyVersion: versionAgreed,
                    analyticsEnabled: currentDetails.AnalyticsEnabled,
                    crashReportingEnabled: currentDetails.CrashReportingEnabled,
                    taskSource: taskSource);
            }

            return taskSource.Task;
        }

        public override Task SetAnalyticsEnabled(bool isEnabled)
        {
            var taskSource = new TaskCompletionSource<bool>();

            if(currentDetails is null)
            {
                taskSource.SetException(new InvalidOperationException("Attempting to set analytics for a DS that has not correctly reported it's policy information"));
            }
            else
            {
                DoSetPolicyDetails(
                    policyVersion: currentDetails.PolicyVersion,
                    agreedPolicyVersion: currentDetails.VersionAgreed,
                    analyticsEnabled: isEnabled,
                    crashReportingEnabled: currentDetails.CrashReportingEnabled,
                    taskSource: taskSource);
            }

            return taskSource.Task;
        }

        public override Task SetCrashReportingEnabled(bool isEnabled)
        {
            var taskSource = new TaskCompletionSource<bool>();

            if(currentDetails is null)
            {
                taskSource.SetException(new InvalidOperationException("Attempting to set crash reporting for a DS that has not correctly reported it's policy information"));
            }
            else
            {
                DoSetPolicyDetails(
                    policyVersion: currentDetails.PolicyVersion,
                    agreedPolicyVersion: currentDetails.VersionAgreed,
                    analyticsEnabled: currentDetails.AnalyticsEnabled,
                    crashReportingEnabled: isEnabled,
                    taskSource: taskSource);
            }

            return taskSource.Task;
        }

        public override Task SetPrivacyConfiguration(uint agreedPolicyVersion, bool crashReportingEnabled, bool analyticsEnabled)
        {
            var taskSource = new TaskCompletionSource<bool>();

            if(currentDetails is null)
            {
                taskSource.SetException(new InvalidOperationException("Attempting to set privacy configuration for a DS that has not correctly reported it's policy information"));
            }
            else
            {
                // Unlike SetPolicyAgreed, the caller's version is stored as given, with no check
                // against PolicyVersion, so it may be lower or higher than it.
                DoSetPolicyDetails(
                    policyVersion: currentDetails.PolicyVersion,
                    agreedPolicyVersion: agreedPolicyVersion,
                    analyticsEnabled: analyticsEnabled,
                    crashReportingEnabled: crashReportingEnabled,
                    taskSource: taskSource);
            }

            return taskSource.Task;
        }

        /// <summary>
        /// Replaces the stored details with a fresh PolicyDetails holding all four values, then
        /// completes the task with true before returning, so the change is already visible when the
        /// caller gets the task.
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

            currentDetails = newPolicy;

            // While unsubscribed the new details are still stored, but the watchables keep their
            // previous values.
            if(subscribed)
            {
                UpdateFromPolicyDetails(currentDetails);
            }
            taskSource.SetResult(true);
        }

        public override void Execute(IEnumerable<string> aCommand)
        {
            // The first token picks the command, matched without regard to case; an empty sequence
            // makes First throw InvalidOperationException.
            string command = aCommand.First().ToLowerInvariant();
            switch(command)
            {
                case "agree":
                    // The returned task is not examined, so a failure from missing details stays
                    // inside that task rather than being thrown from Execute.
                    SetPolicyAgreed();
                    break;
                case "set-analytics":
                    // The second token must parse as a bool ("true" or "false", any case), or
                    // bool.Parse throws; a missing token makes First throw.
                    var analyticsEnabled = bool.Parse(aCommand.Skip(1).First());
                    SetAnalyticsEnabled(analyticsEnabled);
                    break;
                case "set-crashreporting":
                    var crashReportingEnabled = bool.Parse(aCommand.Skip(1).First());
                    SetCrashReportingEnabled(crashReportingEnabled);
                    break;
                case "set-policyconfig":
                    // Arguments come as version, crash reporting, analytics: "set-policyconfig 3
                    // true false" agrees version 3, turns crash reporting on and analytics off.
                    // Fewer than three tokens makes the indexing throw IndexOutOfRangeException.
                    string[] parameters = aCommand.Skip(1).ToArray();

                    SetPrivacyConfiguration(
                        agreedPolicyVersion: uint.Parse(parameters[0]),
                        crashReportingEnabled: bool.Parse(parameters[1]),
                        analyticsEnabled: bool.Parse(parameters[2]));
                    break;
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
