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
    /// Start marks the SDK configured, SetEnabledAsync enabled or not. Nothing is sent anywhere.
    /// </summary>
    public static class AppCenter
    {
        private static readonly object iLock = new object();
        private static bool iConfigured;
        private static bool iEnabled = true;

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
        /// Nothing is ever sent; the SDK only keeps whether it is enabled.
        /// </summary>
        public static Task SetEnabledAsync(bool aEnabled)
        {
            lock (iLock)
            {
                iEnabled = aEnabled;
            }
            return Task.CompletedTask;
        }

        public static Task<bool> IsEnabledAsync()
        {
            lock (iLock)
            {
                return Task.FromResult(iEnabled);
            }
        }
    }
}
