// Stand-in for the maker's UPnP control point library (CyreTro.Net.Core): own code written from
// its callers (006 SupportMediaNetwork). See the README's "Stand-ins".
namespace CyreTro.Net.Core
{
    /// <summary>
    /// The settings a Library is built from; all must be set before Library.Create. The thread
    /// counts, timeouts and user agent shape network traffic, which this stand-in never sends, so
    /// it keeps them without using them.
    /// </summary>
    public class InitParams
    {
        /// <summary>
        /// Whether the loopback adapter is listed among the subnets.
        /// </summary>
        public bool IncludeLoopbackNetworkAdapter { get; set; }
        public bool HostUdpIsLowQuality { get; set; }
        public uint NumSubscriberThreads { get; set; }
        public uint NumActionInvokerThreads { get; set; }
        public uint NumEventSessionThreads { get; set; }
        public uint TcpConnectTimeoutMs { get; set; }
        public uint SubscriptionDurationSecs { get; set; }
        public string HttpUserAgent { get; set; }
        /// <summary>
        /// Runs whenever the machine's network addresses change, and on resume.
        /// </summary>
        public ChangedListener SubnetListChangedListener { get; set; }
        /// <summary>
        /// Receives the library's log lines.
        /// </summary>
        public MessageListener LogOutput { get; set; }
        public MessageListener FatalErrorHandler { get; set; }
    }
}
