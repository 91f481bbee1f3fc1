/*
 * Sends scripts to a mocking server as HTTP POST bodies and turns each JSON reply into a
 * MockingResult. The constructor starts a background task that keeps posting the probe "empty"
 * until the server replies with Success true. Execute waits for that same readiness check, under
 * iAwaitLock, before it posts the real script. Post works through HttpWebRequest's begin/end
 * callbacks and reports to a success or a failure callback, and DoPost blocks on a
 * ManualResetEvent until one of them fires or the timeout runs out. iStarted is the state they
 * share: once it is true, later calls skip polling.
 */
using System;
using meldaTo;
using System.Net;
using System.IO;
using System.Threading.Tasks;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace Kazoo.Core.Mocking
{
    /// <summary>
    /// Reply shape from the mocking server: Success and Message, read and written as two top-level
    /// JSON keys.
    /// </summary>
    public class MockingResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }

        public string ToJson()
        {
            JObject mockingResult = new JObject();
            mockingResult["Success"] = Success;
            mockingResult["Message"] = Message;

            return mockingResult.ToString();
        }

        public static MockingResult ParseJson(string aJson)
        {
            // Throws if aJson is not valid JSON; inside Post's response callback such an exception
            // goes to the failure callback instead.
            JObject obj = JObject.Parse(aJson);
            return new MockingResult
            {
                Success = obj["Success"].Value<bool>(),
                Message = obj["Message"].Value<string>()
            };
        }
    }

    public class MockingClient : IDisposable
    {
        public const uint kDefaultPort = 12055;
        /// <summary>
        /// Used both by the constructor's background readiness wait and by the one-argument
        /// Execute.
        /// </summary>
        public const uint kTimeoutMilliseconds = 5000;

        readonly String iUri;
        Boolean iStarted;
        object iAwaitLock;
        ILog iLog;

        public MockingClient(String aAddress, uint aPort, ILog aLog)
        {
            iLog = aLog;
            iUri = String.Format("http://{0}:{1}", aAddress, aPort);
            iLog.Write(String.Format("Mocking Client using uri: {0}", iUri));

            iStarted = false;
            iAwaitLock = new object();
            // Fire-and-forget, so construction does not block. An Execute made while this poll
            // runs waits on iAwaitLock and then finds iStarted already decided.
            Task.Factory.StartNew(() => { AwaitServer(kTimeoutMilliseconds); });
        }

        /// <summary>
        /// Executes a mocking script
        /// </summary>
        /// <param name="aScript">String containing the script</param>
        public MockingResult Execute(String aScript)
        {
            return Execute(aScript, kTimeoutMilliseconds);
        }
        

        /// <summary>
        /// The readiness wait and the post each get aTimeoutMilliseconds, so one call can take
        /// longer than that value in total.
        /// </summary>
        public MockingResult Execute(String aScript, uint aTimeoutMilliseconds)
        {
            if (!AwaitServer(aTimeoutMilliseconds))
            {
                iLog.Write("MockingClient timed out");
                return new MockingResult { Success = false, Message = "Mocking Server Timeout" };
            }

            return DoPost(aScript, aTimeoutMilliseconds);
        }

        /// <summary>
        /// Wait until the mocking server is responding.
        /// </summary>
        /// <param name="aTimeoutMilliseconds">Number of milliseconds before exiting.  If the mocking server
        /// isn't ready in this time, assume the process timed out</param>
        /// <returns>True if mocking server is responding, false if timeout</returns>
        private bool AwaitServer(uint aTimeoutMilliseconds)
        {
            // Serializes the constructor's task with every Execute caller; after the first
            // success, each caller returns true without posting.
            lock (iAwaitLock)
            {
                if (!iStarted)
                {
                    // Start time of polling; the loop stops once now passes start plus
                    // aTimeoutMilliseconds, e.g. 5000 ms later with the default.
                    var timeout = DateTime.Now;
                    do
                    {
                        // Keep on polling endpoint until mocking server is ready or time out occurs
                        var result = DoPost("empty", aTimeoutMilliseconds);
                        // A failed probe, whether refused, timed out or unparseable, leaves
                        // iStarted false and the loop tries again until the deadline.
                        if (result.Success)
                        {
                            iStarted = true; //signal that heartbeating test doesn't need to be performed
                        }
                    } while (!iStarted && DateTime.Now < timeout.AddMilliseconds(aTimeoutMilliseconds));
                }
                return iStarted;
            }
        }

        /// <summary>
        /// Turns the callback-based Post into a blocking call. Both callbacks set the handle, so
        /// WaitOne returns once Post reports, or fails once the timeout runs out.
        /// </summary>
        private MockingResult DoPost(String aScript, uint aTimeoutMilliseconds)
        {
            using (var waitHandle = new ManualResetEvent(false))
            {
                // Written by whichever callback runs on the I/O thread; read only after WaitOne
                // has succeeded.
                MockingResult result = null;
                Post(iUri, aScript, (String success) =>
                {
                    result = MockingResult.ParseJson(success);
                    SignalQuietly(waitHandle);
                }, (Exception failure) =>
                {

                    iLog.Write("MockingClient script failed to run: " + failure.Message);
                    result = new MockingResult { Success = false, Message = failure.Message };
                    SignalQuietly(waitHandle);
                });
                // On timeout the using block disposes the handle, and a callback that arrives
                // later meets SignalQuietly.
                if (!waitHandle.WaitOne((int)aTimeoutMilliseconds))
                {
                    iLog.Write("MockingClient timed out");
                    return new MockingResult { Success = false, Message = "Mocking Server Timeout" };
                }

                return result;
            }
        }

        /// <summary>
        /// Set on a handle that DoPost has already disposed after a timeout throws
        /// ObjectDisposedException; swallowing it lets a late callback finish without an unhandled
        /// exception.
        /// </summary>
        private static void SignalQuietly(ManualResetEvent aHandle)
        {
            try
            {
                aHandle.Set();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Post(String aEndpoint, String aPayload, Action<String> aResponse, Action<Exception> aFailure)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(aEndpoint);

            request.Method = "POST";
            try
            {
                // Post the data to the server.
                request.BeginGetRequestStream((requestState) =>
                {
                    try
                    {
                        Stream postStream = request.EndGetRequestStream(requestState);
                        // Disposing the writer closes the request stream, which completes the body
                        // before the response is requested.
                        using (StreamWriter writeStream = new StreamWriter(postStream))
                        {
                            writeStream.Write(aPayload);
                            writeStream.Flush();
                        }

                        // Start the asynchronous operation to get the response
                        request.BeginGetResponse((responseState) =>
                        {
                            try
                            {
                                // EndGetResponse throws WebException for error status codes, so a
                                // server error reaches aFailure with that exception's message.
                                HttpWebResponse httpWebResponse = (HttpWebResponse)request.EndGetResponse(responseState);

                                using (StreamReader httpResponseStream = new StreamReader(httpWebResponse.GetResponseStream()))
                                {
                                    string reply = httpResponseStream.ReadToEnd();
                                    // Invoked inside the try, so an exception thrown by the
                                    // handler, such as ParseJson on a non-JSON reply, is passed to
                                    // aFailure as well.
                                    aResponse.Invoke(reply);
                                }
                            }
                            catch (Exception ex)
                            {
                                aFailure.Invoke(ex);
                            }

                        }, request);
                    }
                    catch (Exception ex)
                    {
                        aFailure.Invoke(ex);
                    }

                }, request);
            }
            catch (Exception ex)
            {
                aFailure.Invoke(ex);
            }
        }

        public void Dispose()
        {

        }

    }

}
