using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os;
using CyreTro.Os.App;
using meldaTo;
using Xunit;

namespace Kazoo.Tests
{
    /// <summary>
    /// What the topology tests do on a network: ask for a proxy as callers do, read on the network
    /// thread, and wait for a condition there.
    /// </summary>
    public static class TopologyNetworkExtensions
    {
        /// <summary>
        /// Adds a device whose services aAddServices adds, on the network thread as an injector does.
        /// </summary>
        public static InjectorDevice AddDevice(this TopologyNetwork aNetwork, string aUdn, Action<InjectorDevice> aAddServices)
        {
            var device = new InjectorDevice(aNetwork, aUdn, string.Empty);
            aNetwork.Execute(() => aAddServices(device));
            aNetwork.Add(device);
            return device;
        }

        /// <summary>
        /// A proxy onto the service of the one device the network lists for T.
        /// </summary>
        public static T CreateProxy<T>(this TopologyNetwork aNetwork) where T : IProxy
        {
            var proxy = new TaskCompletionSource<T>();
            aNetwork.Execute(() => aNetwork.Create<T>().Values.Single().Create<T>(p => proxy.SetResult(p), CancellationToken.None));
            Assert.True(proxy.Task.Wait(10000));
            return proxy.Task.Result;
        }

        /// <summary>
        /// The house over Topology1-6, as the model builds it; the layers, top first, go in aLayers
        /// for the caller to dispose after the house.
        /// </summary>
        public static StandardHouse CreateHouse(this TopologyNetwork aNetwork, List<IDisposable> aLayers, ILog aLog)
        {
            var topology1 = new Topology1(aNetwork, aLog);
            var topology2 = new Topology2(topology1, aLog);
            var topology3 = new Topology3(topology2, aLog);
            var topology4 = new Topology4(topology3, aLog);
            var topology5 = new Topology5(topology4, aLog);
            var topology6 = new Topology6(topology5, aLog);
            aLayers.AddRange(new IDisposable[] { topology6, topology5, topology4, topology3, topology2, topology1 });
            return new StandardHouse(aNetwork, topology6.Rooms, aLog);
        }

        public static TValue Read<TValue>(this TopologyNetwork aNetwork, Func<TValue> aRead)
        {
            TValue value = default(TValue);
            aNetwork.Execute(() => value = aRead());
            return value;
        }

        public static void WaitFor(this TopologyNetwork aNetwork, Func<bool> aCondition)
        {
            for (int i = 0; i < 1000 && !aNetwork.Read(aCondition); i++)
            {
                Thread.Sleep(10);
            }
            Assert.True(aNetwork.Read(aCondition));
        }
    }
}
