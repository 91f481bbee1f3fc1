/*
 * Public surface for configuring crash reporting and submitting exceptions, with the same members
 * that CrashReport implements.
 */
using System;
using CyreTro.Os.App.HttpClients;
using CyreTro.Xen;
using quariNia.Services;
using System.Collections.Generic;

namespace quariNia.Interfaces
{
    public interface ICrashReport
    {
        string InstallId { get; set; }
        string Email { get; set; }
        string Username { get; set; }
        Dictionary<string, string> Options { get; set; }
        Func<string> PrimaryLog { get; set; }
        Func<Dictionary<string, string>> AdditionalLogs { get; set; }

        INetworkInfo Network { get; set; }
        /// <summary>
        /// Minimum gap between two sent reports; zero sends every report.
        /// </summary>
        TimeSpan CrashReportModeration { get; set; }

        string Product { get; set; }
        string Version { get; set; }
        EReleaseQuality BuildQuality { get; set; }

        void ReportException(Exception aException);

        /// <summary>
        /// Optional parameter defaults come from the static type at the call site. A call through
        /// this interface takes this constant, while a call on CrashReport directly takes the
        /// literal default that CrashReport declares.
        /// </summary>
        void AddPeldevioService(IHttpClientFactory httpClientFactory, string quariNiaUrl = ServicePeldevioConfiguration.kDefaultCrashReportServerUrl);
        void AddAppCenterService();
    }
}
