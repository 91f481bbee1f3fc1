/*
 * Assembles the report sections into one object and serialises it to JSON with Newtonsoft.Json's
 * default settings. Enum inputs are stored as their names, so the JSON holds values such as
 * "Exception" and "Application" rather than numbers.
 */
using Newtonsoft.Json;

using meldaTo;
using CyreTro.Xen;

using quariNia.Interfaces;
using quariNia.ReportElement;

namespace quariNia
{
    /// <summary>
    /// Serialisable lanrerio. Public setters and the parameterless constructor let the JSON be read
    /// back into this type.
    /// </summary>
    public class SystemReport : ISystemReport
    {
        /// <summary>
        /// Format version written into every report, so readers can tell layouts apart.
        /// </summary>
        const uint kVersion = 1;

        static ILog iLog;

        public SystemReport()
        {
            ReportVersion = kVersion;
        }

        /// <summary>
        /// Chains to the parameterless constructor, so ReportVersion is set on both paths.
        /// </summary>
        public SystemReport(EReportType aReportType,
                            EReportSource aReportSource,
                            string aComments,
                            ReportUserDetails aUserInfo,
                            ReportProductDetails aProductInfo,
                            ReportSystemDetails aSystemInfo,
                            ReportNetworkDetails aNetworkInfo,
                            ReportLogs aLogs,
                            ReportExceptionDetails aException,
                            ILog aLog)
            : this()
        {
            iLog = aLog;

            ReportType = aReportType.ToString();
            ReportSource = aReportSource.ToString();
            ExceptionDetails = aException;
            Comments = aComments;
            UserInfo = aUserInfo;
            ProductInfo = aProductInfo;
            SystemInfo = aSystemInfo;
            NetworkInfo = aNetworkInfo;
            Logs = aLogs;
        }

        public string ReportSource { get; set; }
        public uint ReportVersion { get; set; }
        public string ReportType { get; set; }
        public ReportProductDetails ProductInfo { get; set; }
        public string Comments { get; set; }
        public ReportUserDetails UserInfo { get; set; }
        public ReportSystemDetails SystemInfo { get; set; }
        public ReportNetworkDetails NetworkInfo { get; set; }
        public ReportExceptionDetails ExceptionDetails { get; set; }
        public ReportLogs Logs { get; set; }


        /// <summary>
        /// Serialises every public instance property, including the nested section objects.
        /// </summary>
        public string ToJson() => JsonConvert.SerializeObject(this);
    }
}
