/*
 * Serialises the report and writes it to "{product}.crash" in local application storage, replacing
 * any earlier report. ServiceAppCenter later reads this file back as an attachment.
 */
using System;

using meldaTo;
using CyreTro.Xen;

namespace quariNia.Services
{
    class DiskService : IReportingService
    {
        readonly ILog log;
        readonly string product;
        readonly IFileSystem fileSystem;

        public DiskService(ILog log, IFileSystem fileSystem, string product)
        {
            this.log = log;
            this.product = product;
            this.fileSystem = fileSystem;
        }

        public EReportingService ServiceType => EReportingService.Disk;

        public bool OnException(Exception exception, Interfaces.ISystemReport crashReport)
        {
            var success = false;
            // ToJson runs outside the try, so a serialisation error is thrown to CrashReport's
            // WaitAll rather than becoming false.
            var report = crashReport.ToJson();

            IFolder folder = null;
            IFile file = null;

            try
            {
                // Blocking on Result and Wait wraps asynchronous failures in AggregateException,
                // which the catch below expects.
                folder = fileSystem.CreateLocalApplicationStorage().Result;
                file = folder.CreateFileAsync($"{product}.crash", EFileSystemCollisionOption.ReplaceExisting).Result;
                file.WriteAllTextAsync(report).Wait();
                success = true;
            }
            catch (AggregateException e)
            {
                // Returning true for every inner exception marks all of them handled, so nothing
                // is rethrown and the method returns false.
                e.Handle(ex => true);
            }

            return success;
        }
    }
}
