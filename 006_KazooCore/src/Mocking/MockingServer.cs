/*
 * Runs an HTTP server whose request bodies are mock scripts. Each script is run by
 * MockableScriptRunner against named mocks, and the reply is JSON with a success flag and message.
 * The auto update, ticketing and registration mocks are exposed as properties for the rest of the
 * app. The "network" mock adds and removes injected devices. Wait lets scripts block until the
 * watchable thread and every device have settled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Linq;
using CyreTro.Http;
using CyreTro.Os;
using CyreTro.Os.App;
using meldaTo;

namespace Kazoo.Core.Mocking
{
    public class MockingServer : IDisposable
    {
        private const uint kMaxHttpConnections = 20;
        public const uint kDefaultPort = 12055;

        private readonly IWatchableThread watchableThread;
        private readonly meldaTo.ILog iLog;
        private readonly IHttpFramework iHttpFramework;
        private readonly IList<IInjectorDevice> iDeviceList;
        private readonly MockModelAutoUpdate iModelAutoUpdate;
        private readonly MockTicketFactory iTicketFactory;
        private readonly MockRegistrationEndpoint iRegistrationEndpoint;

        public MockingServer(IWatchableThread watchableThread, TopologyNetwork topologyNetwork, IHttpFrameworkFactory aHttpFrameworkFactory, meldaTo.ILog aLog, uint aPort)
        {
            this.watchableThread = watchableThread;
            iLog = aLog;
            iDeviceList = new List<IInjectorDevice>();

            var mockable = new Mockable();
            // The topology network serves as the mocks' watchable thread, so their commands run on
            // the same thread as network changes.
            iModelAutoUpdate = new MockModelAutoUpdate(topologyNetwork);
            mockable.Add("autoupdate", iModelAutoUpdate);
            iTicketFactory = new MockTicketFactory(topologyNetwork);
            mockable.Add("ticketing", iTicketFactory);
            iRegistrationEndpoint = new MockRegistrationEndpoint(topologyNetwork);
            mockable.Add("registration", iRegistrationEndpoint);

            // These callbacks keep iDeviceList in step with the topology network, and that list is
            // what Wait polls.
            mockable.Add("network", new InjectorMock(topologyNetwork, aHttpFrameworkFactory, d =>
            {
                iDeviceList.Add(d);
                topologyNetwork.Add(d);
            }, d =>
            {
                iDeviceList.Remove(d);
                topologyNetwork.Remove(d);
            }, iLog));

            iHttpFramework = aHttpFrameworkFactory.Create(
                handler => System.Threading.Tasks.Task.Factory.StartNew(
                    () =>
                    {
                        var req = new HttpRequest(new HttpEnvironment(handler).Environment());

                        var result = new MockingResult();

                        // Any exception thrown while running the script becomes an unsuccessful
                        // result carrying its message instead of failing the request.
                        try
                        {
                            using (var reader = new StreamReader(req.RequestBody))
                            {
                                new MockableScriptRunner().Run(Wait, reader, mockable);
                            }

                            result.Success = true;
                            result.Message = string.Empty;
                        }
                        catch (Exception ex)
                        {
                            result.Success = false;
                            result.Message = ex.Message;
                        }

                        iLog.Write("MockingServer response {0} - {1}:", result.Success, result.Message);
                        req.Send(System.Text.Encoding.UTF8.GetBytes(result.ToJson()), "application/json");
                    }), kMaxHttpConnections);

            // The port is set before Start so the listener opens on it.
            iHttpFramework.Port = aPort;
            iHttpFramework.Start();
        }

        public IModelAutoUpdate AutoUpdate { get { return iModelAutoUpdate; } }
        public ITicketFactory TicketFactory { get { return iTicketFactory; } }
        public garviZo.IRegistrationEndpoint RegistrationEndpoint { get { return iRegistrationEndpoint; } }


        /**
         * Poor mans implementation, works because these devices are only Rendevous implementation
         */
        private void Wait()
        {
            // Each pass flushes the watchable thread with an empty action, then polls the devices.
            // Only two settled polls in a row end the wait, so work queued during the first poll
            // is also flushed.
            while (true)
            {
                watchableThread.Execute(() => { });

                if (WaitDevices() == false)
                {
                    continue;
                }

                watchableThread.Execute(() => { });

                if (WaitDevices() == true)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Uses &amp;= rather than &amp;&amp; so every device's Wait runs even after a false; an
        /// empty list counts as settled.
        /// </summary>
        private bool WaitDevices()
        {
            var output = true;

            foreach (var device in iDeviceList)
            {
                output &= device.Wait();
            }

            return output;
        }

        public void Dispose()
        {
            iHttpFramework.Dispose();
        }
    }
}
