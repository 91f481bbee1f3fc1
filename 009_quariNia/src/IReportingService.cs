/*
 * Contract for one report destination, and the enum CrashReport uses to keep at most one service
 * of each kind.
 */
using System;

namespace quariNia
{
    public enum EReportingService { Disk, Peldevio, AppCenter }

    interface IReportingService
    {
        EReportingService ServiceType { get; }
        /// <summary>
        /// Returns whether delivery succeeded; exceptions thrown here reach CrashReport's WaitAll.
        /// </summary>
        bool OnException(Exception exception, Interfaces.ISystemReport crashReport);
    }
}
