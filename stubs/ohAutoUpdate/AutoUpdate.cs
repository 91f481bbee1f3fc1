// Stand-in for ohAutoUpdate.AutoUpdate of the maker's auto-update library, which no registry serves.
// Own code written from its callers in 006: it reads the update feed (JSON) from its address and
// downloads the installer; running the installer is the host system's part and is not done here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Xen;
using meldaTo;
using Newtonsoft.Json.Linq;

namespace ohAutoUpdate
{
    /// <summary>
    /// Checks the update feed for a release newer than the running version. The feed is a JSON array of
    /// releases: <c>{"Name","Version","Quality":"ePublic","Uri","History","CompatibilityFamilyUpgrade","Notes":[]}</c>,
    /// with addresses relative to the feed's. Start checks once in the background and reports what it found.
    /// </summary>
    public class AutoUpdate : Interfaces.IAutoUpdate, IDisposable
    {
        private readonly ILog iLog;
        private readonly Version iVersion;
        private readonly string iProduct;
        private readonly HttpClient iClient = new HttpClient();
        private readonly CancellationTokenSource iDisposed = new CancellationTokenSource();
        private readonly Dictionary<AutoUpdateInfo, string> iDownloads = new Dictionary<AutoUpdateInfo, string>();
        private string iFeedUri;

        /// <summary>The file system, system, runtime and HTTP helpers are the host's; this stand-in needs none.</summary>
        public AutoUpdate(IFileSystem aFileSystem, ILog aLog, ISystemInfo aSystemInfo, IFrameworkRuntime aFrameworkRuntime, IHttpUtility aHttpUtility,
            EReleaseQuality aCurrentQuality, Version aVersion, string aProduct, string aFeedUri, EReleaseQuality aDesiredQuality)
        {
            iLog = aLog;
            iVersion = aVersion;
            iProduct = aProduct;
            iFeedUri = aFeedUri;
            DesiredQuality = aDesiredQuality;
        }

        /// <summary>The maker's feed address for an application.</summary>
        public static string DefaultFeedLocation(string aApplication)
        {
            return "https://cloud.vendor.example/applications/" + aApplication + "/updates.json";
        }

        public EReleaseQuality DesiredQuality { get; set; }
        public uint UpdateProgress { get; private set; }

        public event EventHandler<AutoUpdateEventArgs> EventUpdateAvailabilityChanged;
        public event EventHandler EventUpdateProgress;
        public event EventHandler EventUpdateFailed;

        public void SetUri(string aFeedUri)
        {
            iFeedUri = aFeedUri;
        }

        public void Start()
        {
            Task.Run(() =>
            {
                try
                {
                    EventUpdateAvailabilityChanged?.Invoke(this, new AutoUpdateEventArgs(CheckForUpdate()));
                }
                catch (Exception e)
                {
                    iLog.Write("AutoUpdate: check failed: " + e.Message);
                }
            });
        }

        public AutoUpdateInfo CheckForUpdate()
        {
            var feedUri = new Uri(iFeedUri);
            var releases = JArray.Parse(iClient.GetStringAsync(feedUri, iDisposed.Token).GetAwaiter().GetResult());
            return releases
                .Select(r => new AutoUpdateInfo((string)r["Name"], (string)r["Version"], new Uri(feedUri, (string)r["History"] ?? ""), new Uri(feedUri, (string)r["Uri"]),
                    Enum.Parse<EReleaseQuality>((string)r["Quality"], true), (bool?)r["CompatibilityFamilyUpgrade"] ?? false,
                    r["Notes"]?.Values<string>().ToArray() ?? new string[0]))
                .Where(i => i.Quality >= DesiredQuality && new Version(i.Version) > iVersion)
                .OrderByDescending(i => new Version(i.Version))
                .FirstOrDefault();
        }

        /// <summary>Downloads the installer to the temp folder, raising progress as it arrives and failure if it stops.</summary>
        public async Task DownloadUpdate(AutoUpdateInfo aInfo)
        {
            try
            {
                using (var response = await iClient.GetAsync(aInfo.Uri, HttpCompletionOption.ResponseHeadersRead, iDisposed.Token))
                {
                    response.EnsureSuccessStatusCode();
                    var length = response.Content.Headers.ContentLength ?? 0;
                    var path = Path.Combine(Path.GetTempPath(), iProduct + "-" + aInfo.Version + ".update");
                    using (var input = await response.Content.ReadAsStreamAsync())
                    using (var output = File.Create(path))
                    {
                        var buffer = new byte[81920];
                        long done = 0;
                        int read;
                        while ((read = await input.ReadAsync(buffer, 0, buffer.Length, iDisposed.Token)) > 0)
                        {
                            await output.WriteAsync(buffer, 0, read);
                            done += read;
                            UpdateProgress = length > 0 ? (uint)(done * 100 / length) : 0;
                            EventUpdateProgress?.Invoke(this, EventArgs.Empty);
                        }
                    }
                    lock (iDownloads)
                    {
                        iDownloads[aInfo] = path;
                    }
                }
            }
            catch (Exception e)
            {
                iLog.Write("AutoUpdate: download failed: " + e.Message);
                EventUpdateFailed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// True when the release was downloaded and the apply was not cancelled; the installer itself is
        /// the host system's to run, so nothing is started.
        /// </summary>
        public bool ApplyUpdate(AutoUpdateInfo aInfo, CancellationToken aCancellationToken)
        {
            lock (iDownloads)
            {
                return !aCancellationToken.IsCancellationRequested && iDownloads.TryGetValue(aInfo, out var path) && File.Exists(path);
            }
        }

        public void Dispose()
        {
            iDisposed.Cancel();
            iClient.Dispose();
        }
    }
}
