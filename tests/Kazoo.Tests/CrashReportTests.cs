/*
 * Tests CrashReport with a temp folder as its file system. A reported exception is written as a
 * JSON file named after the product with a .crash extension, holding exception, system, product,
 * user and log sections. A report that falls inside the moderation window after the last crash is
 * not written. With a reporting service added, the same JSON is posted to the given URL, where an
 * HttpListener catches it.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using CyreTro.Os.App.HttpClients;
using CyreTro.Xen;
using CyreTro.Xen.Storage;
using meldaTo;
using Newtonsoft.Json.Linq;
using quariNia;
using quariNia.Interfaces;
using Xunit;

namespace Kazoo.Tests
{
    public class CrashReportTests
    {
        /// <summary>
        /// Keeps the last crash time in memory. DateTime.MinValue leaves no earlier crash, so no
        /// report is moderated away.
        /// </summary>
        private sealed class Persistence : IPersistence
        {
            public DateTime LastCrashDateTime { get; set; } = DateTime.MinValue;
        }

        private static CrashReport Create(TempFolder aTemp, IPersistence aPersistence)
        {
            // Create passes the same product name, version, release quality and log text that the
            // assertions compare against.
            return new CrashReport("install-1", "ann@example.com", "Ann Smith", "Kazoo", "4.12.3", aPersistence, new Log(), () => "app log text",
                EReleaseQuality.eBeta, new NetworkInfo(), new SystemInfo(), new FileSystem(aTemp), new ExceptionFormatter(), new CryptographyUtilities(), new FrameworkRuntime());
        }

        private static void ThrowAndReport(ICrashReport aReport)
        {
            try
            {
                // The exception is thrown and caught here so that it carries a stack trace. The
                // report's Callsite then begins with this method's signature.
                throw new InvalidOperationException("volume out of range");
            }
            catch (Exception e)
            {
                aReport.ReportException(e);
            }
        }

        [Fact]
        public void AReportOfAThrownExceptionHoldsTheExceptionAndTheSystemAndIsSavedAsProductDotCrash()
        {
            using (var temp = new TempFolder())
            {
                ThrowAndReport(Create(temp, new Persistence()));

                JObject report = JObject.Parse(File.ReadAllText(Path.Combine(temp.Path, "Kazoo.crash")));
                JToken exception = report["ExceptionDetails"];
                Assert.Equal("volume out of range", (string)exception["Message"]);
                Assert.Equal("System.InvalidOperationException", (string)exception["ExceptionType"]);
                // The call site is the method that threw, written with its parameter types.
                Assert.StartsWith("Kazoo.Tests.CrashReportTests.ThrowAndReport(ICrashReport)", (string)exception["Callsite"]);
                Assert.EndsWith("CrashReportTests.cs", (string)exception["SourceFile"]);
                Assert.True((uint)exception["SourceLineNumber"] > 0);
                // CallsiteChecksum must equal the hash that CryptographyUtilities computes over
                // the Callsite string.
                Assert.Equal(new CryptographyUtilities().CalculateHash((string)exception["Callsite"]), (string)exception["CallsiteChecksum"]);

                Assert.Equal(Environment.MachineName, (string)report["SystemInfo"]["ComputerName"]);
                Assert.Equal(new SystemInfo().Platform.ToString(), (string)report["SystemInfo"]["Platform"]);
                Assert.Equal(RuntimeInformation.FrameworkDescription, (string)report["SystemInfo"]["RuntimeVersion"]);
                Assert.Equal("eBeta", (string)report["ProductInfo"]["BuildQuality"]);
                Assert.Equal("4.12.3", (string)report["ProductInfo"]["Version"]);
                Assert.Equal("ann@example.com", (string)report["UserInfo"]["UserID"]);
                Assert.Equal("app log text", (string)report["Logs"]["Log"]);
                Assert.Equal("Exception", (string)report["ReportType"]);
            }
        }

        [Fact]
        public void AReportWithinTheModerationTimeOfTheLastIsDropped()
        {
            using (var temp = new TempFolder())
            {
                // The last crash was 3 minutes ago and the moderation is 5 minutes, so this report
                // falls inside the window and is dropped.
                var persistence = new Persistence { LastCrashDateTime = DateTime.Now.AddMinutes(-3) };
                var report = Create(temp, persistence);
                report.CrashReportModeration = TimeSpan.FromMinutes(5);

                ThrowAndReport(report);

                Assert.False(File.Exists(Path.Combine(temp.Path, "Kazoo.crash")));
                // LastCrashDateTime still holds the value from 3 minutes ago, so a dropped report
                // does not restart the window.
                Assert.True(persistence.LastCrashDateTime < DateTime.Now.AddMinutes(-2));
            }
        }

        private static async Task<(string, string, string)> Receive(HttpListener aListener)
        {
            // Serves one request, answers 200 and closes the response before returning the method,
            // content type and body.
            HttpListenerContext context = await aListener.GetContextAsync();
            string body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
            context.Response.StatusCode = 200;
            context.Response.Close();
            return (context.Request.HttpMethod, context.Request.ContentType, body);
        }

        [Fact]
        public async Task ThePeldevioServicePostsTheReportAsJsonToTheAddressItIsGiven()
        {
            // Binding to port 0 gets a free port from the system. The port is released again so
            // HttpListener can take it, and the URL ends in a slash as HttpListener prefixes
            // require.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string url = string.Format("http://127.0.0.1:{0}/api/report/", ((IPEndPoint)port.LocalEndpoint).Port);
            port.Stop();

            using (var temp = new TempFolder())
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                // Receive is started before the crash is reported, so a request is already awaited
                // when the post arrives.
                Task<(string, string, string)> received = Receive(listener);

                var httpClientFactory = new HttpClientFactory(new DefaultMessageHandlerFactory(null));
                httpClientFactory.RegisterConfigurator(new DefaultNoCacheConfigurator());
                httpClientFactory.RegisterConfigurator(new DefaultNoRedirectConfigurator());
                var report = Create(temp, new Persistence());
                report.AddPeldevioService(httpClientFactory, url);

                ThrowAndReport(report);

                (string method, string contentType, string body) = await received.WaitAsync(TimeSpan.FromSeconds(10));
                Assert.Equal("POST", method);
                Assert.StartsWith("application/json", contentType);
                Assert.Equal("volume out of range", (string)JObject.Parse(body)["ExceptionDetails"]["Message"]);
                // The posted body is the same text as the file written to the temp folder.
                Assert.Equal(File.ReadAllText(Path.Combine(temp.Path, "Kazoo.crash")), body);
            }
        }
    }
}
