using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os;
using CyreTro.Os.App;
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
        /// A proxy onto the service of the one device the network lists for T.
        /// </summary>
        public static T CreateProxy<T>(this TopologyNetwork aNetwork) where T : IProxy
        {
            var proxy = new TaskCompletionSource<T>();
            aNetwork.Execute(() => aNetwork.Create<T>().Values.Single().Create<T>(p => proxy.SetResult(p), CancellationToken.None));
            Assert.True(proxy.Task.Wait(10000));
            return proxy.Task.Result;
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
