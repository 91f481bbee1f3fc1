/*
 * Captures operating system and runtime details at the moment of the report.
 */
using System.Globalization;

using CyreTro.Xen;

namespace quariNia.ReportElement
{
    public class ReportSystemDetails
    {
        internal ReportSystemDetails() { }

        public ReportSystemDetails(ISystemInfo aSystemInfo, IFrameworkRuntime aFrameworkRuntime)
        {
            ServicePack = aSystemInfo.ServicePack;
            Platform = aSystemInfo.Platform.ToString();
            VersionString = aSystemInfo.VersionString;
            ComputerName = aSystemInfo.ComputerName;
            // Read from the culture of the thread building the report, which for CrashReport is
            // the thread that called ReportException.
            Locale = CultureInfo.CurrentCulture.ToString();
            // Version of the framework runtime, kept separate from the operating system version
            // above.
            RuntimeVersion = aFrameworkRuntime.VersionString;
        }

        public string ComputerName { get; set; }
        public string Platform { get; set; }
        public string VersionString { get; set; }
        public string ServicePack { get; set; }
        public string Locale { get; set; }
        public string RuntimeVersion { get; set; }
    }
}
