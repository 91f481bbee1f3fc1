/*
 * Reports the platform and operating system details that .NET's OperatingSystem and Environment
 * expose. Platform runs its tests one after another and returns the first match, so the order
 * decides the answer wherever more than one test could hold. The string properties are read fresh
 * on each get.
 */
using System;

namespace CyreTro.Xen
{
    /// <summary>
    /// ISystemInfo over the .NET runtime's view of the operating system.
    /// </summary>
    public class SystemInfo : ISystemInfo
    {
        public EPlatform Platform
        {
            get
            {
                if (OperatingSystem.IsAndroid())
                {
                    return EPlatform.Android;
                }
                if (OperatingSystem.IsIOS())
                {
                    return EPlatform.iOS;
                }
                if (OperatingSystem.IsWindows())
                {
                    return EPlatform.Windows;
                }
                if (OperatingSystem.IsMacOS())
                {
                    return EPlatform.Mac;
                }
                if (OperatingSystem.IsLinux())
                {
                    return EPlatform.Linux;
                }
                // Reached only when none of the five checks matches.
                return EPlatform.Unknown;
            }
        }

        /// <summary>
        /// For example "Unix 6.8.0.1" or "Microsoft Windows NT 10.0.22631.0".
        /// </summary>
        public string VersionString
        {
            get { return Environment.OSVersion.VersionString; }
        }

        public string ServicePack
        {
            get { return Environment.OSVersion.ServicePack; }
        }

        public string ComputerName
        {
            get { return Environment.MachineName; }
        }
    }
}
