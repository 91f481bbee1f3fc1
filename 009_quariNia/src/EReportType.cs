/*
 * Kind of report; CrashReport only generates Exception reports.
 */
namespace quariNia
{
    public enum EReportType
    {
        Exception,
        Assertion,
        Enhancement,
        Defect
    }
}
