/*
 * Storage for the time of the last sent crash report, which drives moderation.
 */
using System;

namespace quariNia.Interfaces
{
    public interface IPersistence
    {
        /// <summary>
        /// Implementations may throw NotSupportedException or NotImplementedException; CrashReport
        /// then treats the time as unknown.
        /// </summary>
        DateTime LastCrashDateTime { get; set; }
    }
}
