/*
 * Links CrashReport to the App Center Crashes SDK, which captures and uploads crashes itself.
 * Construction checks that App Center is configured, then wires logging to the static Crashes
 * events and sets upload to proceed without a user prompt. When App Center builds a report, the
 * last file that DiskService wrote is attached as JSON.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;

using meldaTo;
using CyreTro.Xen;

namespace quariNia.Services
{
    class ServiceAppCenter : IReportingService
    {
        readonly ILog log;
        readonly string product;
        readonly IFileSystem fileSystem;
        readonly Func<DateTime> lastCrashTime;
        readonly CancellationToken cancellationToken;

        public ServiceAppCenter(ILog log, IFileSystem fileSystem, CancellationToken cancellationToken, Func<DateTime> lastCrashTime, string product)
        {
            this.log = log;
            this.fileSystem = fileSystem;
            this.lastCrashTime = lastCrashTime;
            this.cancellationToken = cancellationToken;
            this.product = product;

            // Throwing here stops CrashReport from registering the service.
            if (!AppCenter.Configured)
            {
                throw new InvalidOperationException("AppCenter Crash Reporting service can't be configured if AppCenter has not been initialised first!");
            }

            ConfigureLogMessages();
            ConfigureSendLogic();
        }

        public EReportingService ServiceType => EReportingService.AppCenter;

        /// <summary>
        /// Nothing is sent from here; App Center uploads through its own Crashes pipeline and the
        /// callbacks set up below.
        /// </summary>
        public bool OnException(Exception exception, Interfaces.ISystemReport crashReport) => true;

        void ConfigureLogMessages()
        {
            // These handlers are added to static events, so every instance constructed adds
            // another set.
            Crashes.SendingErrorReport += (s, e) =>
            {
                this.log.Write("AppCenter :: Sending error report: {0}", e.Report.Id);
            };

            Crashes.SentErrorReport += (s, e) =>
            {
                this.log.Write("AppCenter :: Error report: {0} - Sent!", e.Report.Id);
            };

            Crashes.FailedToSendErrorReport += (s, e) =>
            {
                this.log.Write("AppCenter :: Failed to send error report: {0}", e.Report.Id, e.Exception);
            };
        }

        void ConfigureSendLogic()
        {
            // Returning true makes App Center wait for a confirmation, and the background task
            // immediately gives Send, so the report uploads without asking the user.
            Crashes.ShouldAwaitUserConfirmation = () =>
            {
                Task.Run(() => Crashes.NotifyUserConfirmation(UserConfirmation.Send), cancellationToken);
                return true;
            };

            Crashes.GetErrorAttachments = (ErrorReport report) => GetReportAttachments(report);
        }

        ErrorAttachmentLog[] GetReportAttachments(ErrorReport report)
        {
            ErrorAttachmentLog[] attachments = new ErrorAttachmentLog[0];
            string contentForFile = "Some random string of content that comes from the app...";

            var folder = fileSystem.CreateLocalApplicationStorage().Result;
            // OpenIfExists creates an empty file when none exists. An empty file makes no
            // attachments, so nothing is attached before DiskService has written a report.
            var file = folder.CreateFileAsync($"{product}.crash",EFileSystemCollisionOption.OpenIfExists).Result;

            if (file != null)
            {
                contentForFile = file.ReadAllTextAsync().Result;
                Byte[] bytes = Encoding.UTF8.GetBytes(contentForFile);

                if (!string.IsNullOrEmpty(contentForFile))
                {
                    // The file holds the most recent report DiskService wrote, which may come from
                    // an earlier exception than the crash App Center is sending; the text
                    // attachment says so.
                    attachments = new ErrorAttachmentLog[]
                    {
                        ErrorAttachmentLog.AttachmentWithText("Warning: Attached file might not relate to this crash instance!", string.Empty),
                        ErrorAttachmentLog.AttachmentWithBinary(bytes, $"{product}.crash.json", "application/json")
                    };
                }
            }

            return attachments;
        }
    }
}
