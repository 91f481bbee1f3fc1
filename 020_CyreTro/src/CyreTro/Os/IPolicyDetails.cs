namespace CyreTro.Os
{
    /// <summary>
    /// A device's privacy policy state: the policy's version, the version the user agreed to, and
    /// the two data-sharing choices.
    /// </summary>
    public interface IPolicyDetails
    {
        uint PolicyVersion { get; }
        uint VersionAgreed { get; }
        bool AnalyticsEnabled { get; }
        bool CrashReportingEnabled { get; }
    }
}
