/*
 * Collects product, user, system, network, log and exception details into a SystemReport and
 * passes it to each registered reporting service. The constructor always registers a DiskService,
 * and AddPeldevioService and AddAppCenterService each add at most one more service of their kind.
 * ReportException builds the report on the calling thread and asks ShouldSend whether the
 * moderation window allows sending. If it does, it runs every service's OnException on the thread
 * pool and blocks until they all finish. The persisted last-crash time is the state shared between
 * reports, and the App Center service also reads it through the Persistence property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using quariNia.Interfaces;
using quariNia.Services;
using meldaTo;
using CyreTro.Os.App.HttpClients;
using CyreTro.Xen;

namespace quariNia
{
    public class CrashReport : ICrashReport
    {
        readonly ILog log;
        readonly ISystemInfo systemInfo;
        readonly IFileSystem fileSystem;
        readonly IExceptionFormatter exceptionFormatter;
        readonly ICryptographyUtilities cryptographyUtilities;
        readonly IFrameworkRuntime frameworkRuntime;
        readonly List<IReportingService> reportingServices;
        /// <summary>
        /// Its token is passed to each service task and to ServiceAppCenter, so cancelling this
        /// source stops any of those tasks that have not started yet.
        /// </summary>
        readonly CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// These values are read each time a report is built, so a change made through the
        /// properties affects only later reports.
        /// </summary>
        string installId;
        string email;
        string username;
        string product;
        string version;
        INetworkInfo networkInfo;

        /// <summary>
        /// Set once at construction; GenerateSystemReport subtracts it from the current time to
        /// give the report's uptime.
        /// </summary>
        DateTime startTime;
        EReleaseQuality buildQuality;
        Func<string> primaryLog;
        Func<Dictionary<string, string>> additionalLogs;
        Dictionary<string, string> options;
        TimeSpan crashReportModerationTimeout;
        IPersistence persistance;

        public CrashReport(
            string installId,
            string email,
            string username,
            string product,
            string version,
            IPersistence persistance,
            ILog log,
            Func<string> primaryLog,
            EReleaseQuality buildQuality,
            INetworkInfo networkInfo,
            ISystemInfo systemInfo,
            IFileSystem fileSystem,
            IExceptionFormatter exceptionFormatter,
            ICryptographyUtilities cryptographyUtilities,
            IFrameworkRuntime frameworkRuntime)
        {
            this.installId = installId;
            this.email = email;
            this.username = username;
            this.product = product;
            this.version = version;
            this.persistance = persistance;
            this.systemInfo = systemInfo;
            this.fileSystem = fileSystem;
            this.exceptionFormatter = exceptionFormatter;
            this.cryptographyUtilities = cryptographyUtilities;
            this.frameworkRuntime = frameworkRuntime;
            // Every message from this class and its services carries Source=CrashReporter, because
            // the services receive this tagged log rather than the caller's.
            this.log = log.With("Source", "CrashReporter");
            this.buildQuality = buildQuality;
            this.startTime = DateTime.Now;
            this.networkInfo = networkInfo;
            this.primaryLog = primaryLog;
            // Zero disables moderation, so by default ShouldSend approves every report.
            this.crashReportModerationTimeout = TimeSpan.Zero;
            this.reportingServices = new List<IReportingService>();
            this.cancellationTokenSource = new CancellationTokenSource();

            // The disk service gets the product name as it is now; setting Product later renames
            // only what other services and new reports use, not the file name DiskService writes.
            var diskService = new DiskService(this.log, this.fileSystem, this.product);
            this.reportingServices.Add(diskService);
       }

        public TimeSpan CrashReportModeration
        {
            get { return crashReportModerationTimeout; }
            set { crashReportModerationTimeout = value; }
        }

        public INetworkInfo Network
        {
            get { return networkInfo; }
            set { networkInfo = value; }
        }

        public IPersistence Persistence
        {
            get { return persistance; }
            set { persistance = value; }
        }

        public string Product
        {
            get { return product; }
            set { product = value; log.Write($"Product: {product}"); }
        }

        public string Version
        {
            get { return version; }
            set { version = value; log.Write($"Version: v{version}"); }
        }

        public EReleaseQuality BuildQuality
        {
            get { return buildQuality; }
            set { buildQuality = value; }
        }

        public string InstallId
        {
            get { return installId; }
            set { installId = value; }
        }

        public string Email
        {
            get { return email; }
            set { email = value; }
        }

        public string Username
        {
            get { return username; }
            set { username = value; }
        }

        public Dictionary<string, string> Options
        {
            get { return options; }
            set { options = value; }
        }

        public Func<string> PrimaryLog
        {
            get { return primaryLog; }
            set { primaryLog = value; }
        }

        public Func<Dictionary<string, string>> AdditionalLogs
        {
            get { return additionalLogs; }
            set { additionalLogs = value; }
        }

        public void AddPeldevioService(IHttpClientFactory httpClientFactory, string peldevioCrashReporUrl = "http://crashreports.example/api/report")
        {
            // Services are unique by ServiceType, so a second call does nothing, even when it
            // passes a different URL.
            if (!reportingServices.Any(v => v.ServiceType == EReportingService.Peldevio))
            {
                var peldevioConfiguration = new ServicePeldevioConfiguration(peldevioCrashReporUrl);
                var peldevioService = new ServicePeldevio(log, peldevioConfiguration, httpClientFactory);
                reportingServices.Add(peldevioService);
            }
        }

        public void AddAppCenterService()
        {
            if (!reportingServices.Any(v => v.ServiceType == EReportingService.AppCenter))
            {
                // The ServiceAppCenter constructor throws InvalidOperationException when App
                // Center is not configured, and then no service is added. The lambda reads
                // Persistence at call time, so it sees a later replacement.
                var appCenterService = new ServiceAppCenter(log, fileSystem, cancellationTokenSource.Token, () => Persistence.LastCrashDateTime, product);
                reportingServices.Add(appCenterService);
            }
        }

        /// <summary>
        /// Synchronous: it returns only after every service has finished or failed.
        /// </summary>
        public void ReportException(Exception e)
        {
            var systemReport = GenerateCrashReport(e);
            ProcessReport(e, systemReport);
        }

        /// <summary>
        /// Returns true when the report may be sent and records now as the last crash time. For
        /// example, with moderation at 5 minutes and the last sent crash 2 minutes ago, 2 is not
        /// greater than 5, so nothing is sent and the stored time stays unchanged.
        /// </summary>
        internal bool ShouldSend(ISystemReport systemReport)
        {
            var send = false;
            var now = System.DateTime.Now;
            var last = System.DateTime.MinValue;

            try
            {
                // A persistence that cannot store the time throws one of the caught exceptions;
                // last then stays at MinValue, the gap looks huge, and the report is sent.
                last = persistance.LastCrashDateTime;
            }
            catch (NotSupportedException) { }
            catch (NotImplementedException) { }

            if (crashReportModerationTimeout == TimeSpan.Zero || now.Subtract(last) > crashReportModerationTimeout)
            {
                send = true;

                try
                {
                    // The time is stored only when a report is approved, so the window is measured
                    // from the last report sent, not the last one suppressed.
                    persistance.LastCrashDateTime = now;
                }
                catch (NotSupportedException) { }
                catch (NotImplementedException) { }
            }

            return send;
        }

        internal SystemReport GenerateCrashReport(Exception exception) =>
            GenerateSystemReport(EReportType.Exception, string.Empty, exception);

        internal SystemReport GenerateSystemReport(EReportType reportType, string comment, Exception exception)
        {
            // The email is passed as both the first and third user field, and the product as both
            // the second and third product field.
            return new SystemReport(reportType,
                                    EReportSource.Application,
                                    comment,
                                    new ReportElement.ReportUserDetails(this.email, this.username, this.email, this.options),
                                    new ReportElement.ReportProductDetails(this.installId, product, product, version, buildQuality, DateTime.Now - startTime),
                                    new ReportElement.ReportSystemDetails(systemInfo, frameworkRuntime),
                                    new ReportElement.ReportNetworkDetails(networkInfo, log),
                                    new ReportElement.ReportLogs(this.primaryLog != null ? this.primaryLog() : null, this.additionalLogs != null ? this.additionalLogs() : null),
                                    new ReportElement.ReportExceptionDetails(this.exceptionFormatter, this.cryptographyUtilities, exception),
                                    this.log);
        }

        void ProcessReport(Exception cause, ISystemReport crashReport)
        {
            Int32 taskOffset = 0;
            // One slot per registered service; this is filled only when ShouldSend approves the
            // report.
            Task[] tasks = new Task[reportingServices.Count];

            if (ShouldSend(crashReport))
            {
                foreach (var service in reportingServices)
                {
                    // Every service gets the same report instance. The boolean that OnException
                    // returns is discarded, so only a thrown exception counts as a failure here.
                    tasks[taskOffset++] = Task.Run(() => service.OnException(cause, crashReport), cancellationTokenSource.Token);
                }

                try
                {
                    // WaitAll waits for all tasks and then throws one AggregateException if any
                    // faulted. It is caught, so a failing service cannot make ReportException
                    // throw.
                    Task.WaitAll(tasks);
                }
                catch (Exception e)
                {
                    this.log.Write("One or more of the services failed to process lanrerio.", e);
                }
            }
        }
    }
}
