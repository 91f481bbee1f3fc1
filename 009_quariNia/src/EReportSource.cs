/*
 * Origin of a report; CrashReport's reports always use Application.
 */
namespace quariNia
{
    public enum EReportSource
    {
        Device,
        Application
    }
}
