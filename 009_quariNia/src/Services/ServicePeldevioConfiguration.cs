/*
 * Holds the Peldevio server URL and refuses a null or empty one at construction.
 */
using System;

namespace quariNia.Services
{
    class ServicePeldevioConfiguration
    {
        /// <summary>
        /// Default URL for ICrashReport.AddPeldevioService and for this constructor.
        /// </summary>
        internal const string kDefaultCrashReportServerUrl = "http://crashreports.example/api/report";

        public ServicePeldevioConfiguration(string crashReportUrl = kDefaultCrashReportServerUrl)
        {
            if (string.IsNullOrEmpty(crashReportUrl))
            {
                // Failing here means AddPeldevioService throws and registers no service.
                throw new ArgumentException("Value can't be null or empty", nameof(crashReportUrl));
            }

            ServerUrl = crashReportUrl;
        }

        public string ServerUrl { get; private set; }
    }
}
