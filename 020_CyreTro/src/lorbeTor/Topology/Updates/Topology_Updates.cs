/*
 * Describes how a device reports software updates. The four status enums carry snake_case wire
 * names and are read and written through TolerantEnumConverter. Read-only interfaces hold
 * snapshots of software, job and executor state. The update proxy publishes those snapshots as
 * watchable state variables and offers async actions, each with a v2 form that returns a uint.
 */
using System.Threading.Tasks;

using CyreTro.Os.App;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace lorbeTor.Topology.Updates
{
    /// <summary>
    /// Because the converter is attached to the enum type, Json.NET applies it wherever this enum
    /// is serialised, with no per-property attribute. This holds for all four enums here.
    /// </summary>
    [JsonConverter(typeof(TolerantEnumConverter))]
    public enum ESoftwareStatus
    {
        /// <summary>
        /// Unknown is declared first in every enum, so it is the default (0) value, and it has no
        /// EnumMember name.
        /// </summary>
        Unknown,
        /// <summary>
        /// The EnumMember Value is the JSON string. Renaming the C# member keeps the wire form, but
        /// changing Value changes it.
        /// </summary>
        [EnumMember(Value = "waiting_for_data")]
        WaitingForData,
        [EnumMember(Value = "update_available")]
        UpdateAvailable,
        [EnumMember(Value = "on_latest")]
        OnLatest,
        [EnumMember(Value = "network_error")]
        NetworkError
    }

    [JsonConverter(typeof(TolerantEnumConverter))]
    public enum EJobStatus
    {
        Unknown,
        [EnumMember(Value = "allocated")]
        Allocated,
        [EnumMember(Value = "open")]
        Open,
        [EnumMember(Value = "closed")]
        Closed
    }

    [JsonConverter(typeof(TolerantEnumConverter))]
    public enum EJobOutcome
    {
        /// <summary>
        /// None and Unknown are separate members: None has the wire name "none", while Unknown has
        /// no wire name.
        /// </summary>
        Unknown,
        [EnumMember(Value = "none")]
        None,
        [EnumMember(Value = "success")]
        Success,
        [EnumMember(Value = "no_work_required")]
        NoWorkRequired,
        [EnumMember(Value = "error")]
        Error,
        [EnumMember(Value = "interrupted")]
        Interrupted
    }

    [JsonConverter(typeof(TolerantEnumConverter))]
    public enum EExecutorStatus
    {
        Unknown,
        [EnumMember(Value = "idle")]
        Idle,
        [EnumMember(Value = "prefetch_in_progress")]
        PrefetchInProgress,
        [EnumMember(Value = "prefetch_complete")]
        PrefetchComplete,
        [EnumMember(Value = "applying")]
        Applying,
        [EnumMember(Value = "complete")]
        Complete,
        [EnumMember(Value = "error")]
        Error,
        [EnumMember(Value = "no_work_required")]
        NoWorkRequired
    }

    public interface ISoftwareStatus
    {
        SoftwareVersion CurrentSoftware { get; }
        ESoftwareStatus Status { get; }
        SoftwareUpdateInfo UpdateInfo { get; }
    }

    public interface IJobStatus
    {
        /// <summary>
        /// Jobs is the only settable member in these interfaces, so holders of an IJobStatus can
        /// replace the whole array.
        /// </summary>
        JobStatusDetails[] Jobs { get; set; }
    }

    public interface IExecutorStatus
    {
        string Url { get; }
        EExecutorStatus Status { get; }
    }

    public interface IProxyUpdate : IProxy
    {
        /// <summary>
        /// SupportsV2 is reported by the proxy itself, so callers check it before choosing between
        /// an action and its v2 form.
        /// </summary>
        bool SupportsV2 { get; }

        // state variables
        IWatchable<IJobStatus> JobStatus { get; }
        /// <summary>
        /// Software and executor status arrive as watchable snapshots, so callers observe changes
        /// instead of polling.
        /// </summary>
        IWatchable<ISoftwareStatus> SoftwareStatus { get; }
        IWatchable<IExecutorStatus> ExecutorStatus { get; }

        // actions
        Task Apply();
        /// <summary>
        /// Apply2, Recover2 and PushManifest2 parallel Apply, Recover and PushManifest but yield a
        /// uint result.
        /// </summary>
        Task<uint> Apply2();
        Task CheckNow();
        Task Recover();
        Task<uint> Recover2();
        /// <summary>
        /// The manifest location is passed as a string, and nothing here checks its form.
        /// </summary>
        Task PushManifest(string manifestUri);
        Task<uint> PushManifest2(string manifestUri);
    }
}
