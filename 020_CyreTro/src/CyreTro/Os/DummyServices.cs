/*
 * Wraps device services for playlist control and for privacy settings. ProxyPlaylist passes every
 * playlist member straight through to its wrapped ServicePlaylist. ServicePrivacy is an abstract
 * base that holds three watchable privacy flags, while subclasses supply the setters. Its JSON
 * text is parsed into a PolicyDetails object by ParsePolicyDetails and then handed to
 * UpdateFromPolicyDetails, which refreshes the flags on the device network. Dispose releases the
 * three flags before the base service.
 */
using System;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;

using CyreTro.Os.App;
using Newtonsoft.Json;
using meldaTo;

namespace CyreTro.Os
{
    /// <summary>
    /// Holds no state of its own: each property and call reads or invokes the same member on the
    /// wrapped service passed to the base constructor.
    /// </summary>
    public class ProxyPlaylist : Proxy<ServicePlaylist>, IProxyPlaylist
    {
        public ProxyPlaylist(ServicePlaylist aService, IDevice aDevice) : base(aService, aDevice) { }

        public IWatchable<uint> Id => service.Id;
        public IWatchable<int> InfoCurrentIndex => service.InfoCurrentIndex;
        public IWatchable<IInfoMetadata> InfoNext => service.InfoNext;
        public IWatchable<string> TransportState => service.TransportState;
        public IWatchable<bool> Repeat => service.Repeat;
        public IWatchable<bool> Shuffle => service.Shuffle;

        public uint TracksMax => service.TracksMax;
        public string ProtocolInfo => service.ProtocolInfo;

        public Task Play() => service.Play();
        public Task Pause() => service.Pause();
        public Task Stop() => service.Stop();
        public Task Previous() => service.Previous();
        public Task Next() => service.Next();
        public Task SeekId(IMediaPresetIdentifier aValue) => service.SeekId(aValue);
        public Task SeekSecondAbsolute(uint aValue) => service.SeekSecondAbsolute(aValue);
        public Task SeekSecondRelative(int aValue) => service.SeekSecondRelative(aValue);
        public Task<IMediaPresetIdentifier> Insert(IMediaPresetIdentifier aMediaPreset, string aUri, IMediaMetadata aMetadata) => service.Insert(aMediaPreset, aUri, aMetadata);
        public Task<IMediaPresetIdentifier> InsertNext(string aUri, IMediaMetadata aMetadata) => service.InsertNext(aUri, aMetadata);
        public Task<IMediaPresetIdentifier> InsertEnd(string aUri, IMediaMetadata aMetadata) => service.InsertEnd(aUri, aMetadata);
        public Task MakeRoomForInsert(uint aCount) => service.MakeRoomForInsert(aCount);
        public Task Delete(IMediaPresetIdentifier aValue) => service.Delete(aValue);
        public Task DeleteAll() => service.DeleteAll();
        public Task SetRepeat(bool aValue) => service.SetRepeat(aValue);
        public Task SetShuffle(bool aValue) => service.SetShuffle(aValue);

        public IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot => service.Snapshot;

        /// <summary>
        /// Explicit interface members map IProxy.Device and IDisposable.Dispose onto the base class
        /// members of the same name.
        /// </summary>
        IDevice IProxy.Device => Device;
        void IDisposable.Dispose() => Dispose();
    }

    class PolicyDetails : IPolicyDetails
    {
        /// <summary>
        /// The hyphenated names are the JSON keys; the agreed and policy versions are compared when
        /// the agreed flag is derived.
        /// </summary>
        [JsonProperty(PropertyName = "version-policy")]
        public uint PolicyVersion { get; set; }

        [JsonProperty(PropertyName = "version-agreed")]
        public uint VersionAgreed { get; set; }

        [JsonProperty(PropertyName = "activity-stats")]
        public bool AnalyticsEnabled { get; set; }

        [JsonProperty(PropertyName = "crash-reports")]
        public bool CrashReportingEnabled { get; set; }
    }

    public abstract class ServicePrivacy : Service
    {
        protected Watchable<bool> watchablePolicyAgreed;
        protected Watchable<bool> watchableAnalyticsEnabled;
        protected Watchable<bool> watchableCrashReportingEnabled;

        public abstract Task SetPolicyAgreed();
        public abstract Task SetAnalyticsEnabled(bool isEnabled);
        public abstract Task SetCrashReportingEnabled(bool isEnabled);

        public abstract Task SetPrivacyConfiguration(uint agreedPolicyVersion, bool crashReportingEnabled, bool analyticsEnabled);

        protected ServicePrivacy(IInjectorDevice device, meldaTo.ILog log) : base(device, log)
        {
            // All three flags start false and stay false until a subclass feeds parsed details
            // into UpdateFromPolicyDetails.
            watchablePolicyAgreed = new Watchable<bool>(device.Network, "PolicyAgreed", false);
            watchableAnalyticsEnabled = new Watchable<bool>(device.Network, "AnalyticsEnabled", false);
            watchableCrashReportingEnabled = new Watchable<bool>(device.Network, "CrashReportingEnabled", false);
        }

        public IWatchable<bool> PolicyAgreed => watchablePolicyAgreed;
        public IWatchable<bool> AnalyticsEnabled => watchableAnalyticsEnabled;
        public IWatchable<bool> CrashReportingEnabled => watchableCrashReportingEnabled;

        public override IProxy OnCreate(IDevice aDevice) => new ProxyPrivacy(this, aDevice);

        protected void UpdateFromPolicyDetails(IPolicyDetails policyDetails)
        {
            // A null argument, such as the result of a failed parse, leaves all three flags at
            // their previous values.
            if(policyDetails != null)
            {
                // The updates are queued on the same network the watchables were created with, so
                // the three values are applied together in one scheduled action.
                Device.Network.Schedule(() => {
                    // Agreed means the accepted version has caught up with the current policy:
                    // agreed 4 with policy 4 gives true, while agreed 3 with policy 4 gives false.
                    watchablePolicyAgreed.Update(policyDetails.VersionAgreed >= policyDetails.PolicyVersion);
                    watchableAnalyticsEnabled.Update(policyDetails.AnalyticsEnabled);
                    watchableCrashReportingEnabled.Update(policyDetails.CrashReportingEnabled);
                });
            }
        }

        protected IPolicyDetails ParsePolicyDetails(string jsonFromDS)
        {
            try
            {
                // JSON keys that are absent keep their default values of 0 or false, so a document
                // with neither version key yields 0 for both and counts as agreed.
                return JsonConvert.DeserializeObject<PolicyDetails>(jsonFromDS);
            }
            catch(System.Exception e)
            {
                // Any parse failure is logged and then falls through to return null, which the
                // update method ignores.
                log.With("ServicePrivacy", function: nameof(ParsePolicyDetails)).Write("Failed to deserialize policy information from DS.", e);
            }

            return null;
        }

        public override void Dispose()
        {
            // Each flag is disposed and then set to null, so a repeated Dispose call skips it
            // through the null-conditional call; the base class is disposed last.
            watchablePolicyAgreed?.Dispose();
            watchablePolicyAgreed = null;

            watchableAnalyticsEnabled?.Dispose();
            watchableAnalyticsEnabled = null;

            watchableCrashReportingEnabled?.Dispose();
            watchableCrashReportingEnabled = null;
            
            base.Dispose();
        }
    }
}
