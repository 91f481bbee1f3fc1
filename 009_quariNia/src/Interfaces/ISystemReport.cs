/*
 * Read-only view of a report's sections that reporting services receive; ToJson gives the text
 * that DiskService and ServicePeldevio write or send.
 */
using quariNia.ReportElement;

namespace quariNia.Interfaces
{
    public interface ISystemReport
    {
        string ToJson();

        string ReportSource { get; set; }
        uint ReportVersion { get; set; }
        string ReportType { get; set; }
        ReportProductDetails ProductInfo { get; set; }
        string Comments { get; set; }
        ReportUserDetails UserInfo { get; set; }
        ReportSystemDetails SystemInfo { get; set; }
        ReportNetworkDetails NetworkInfo { get; set; }
        ReportExceptionDetails ExceptionDetails { get; set; }
        ReportLogs Logs { get; set; }
    }
}
