// Stand-in for Microsoft.AppCenter.AppCenter and LogLevel of the App Center SDK; it sends nothing.
using System;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public enum LogLevel
    {
        Verbose
    }

    /// <summary>
    /// Start marks the SDK configured. Nothing is sent anywhere.
    /// </summary>
    public static class AppCenter
    {
        private static readonly object iLock = new object();
        private static bool iConfigured;

        public static LogLevel LogLevel { get; set; }

        public static bool Configured
        {
            get
            {
                lock (iLock)
                {
                    return iConfigured;
                }
            }
        }

        public static void Start(string aAppSecret, params Type[] aServices)
        {
            lock (iLock)
            {
                iConfigured = true;
            }
        }

        /// <summary>
        /// Nothing is ever sent, so there is nothing to switch.
        /// </summary>
        public static Task SetEnabledAsync(bool aEnabled)
        {
            return Task.CompletedTask;
        }
    }
}
