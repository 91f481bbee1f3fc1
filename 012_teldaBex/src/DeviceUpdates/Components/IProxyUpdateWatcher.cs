/*
 * Internal contract tracking an update proxy: its version, job, executor and software status, a
 * change event, and an awaitable proxy that honours cancellation.
 */
using System;
using System.Threading;
using lorbeTor.Topology.Updates;

namespace teldaBex.DeviceUpdates.Components
{
    internal interface IProxyUpdateWatcher
    {
        int ProxyVersion { get; }
        IJobStatus JobStatus { get; }
        IExecutorStatus ExecutorStatus { get; }
        ISoftwareStatus SoftwareStatus { get; }

        event EventHandler<EventArgs> EventChanged;

        System.Threading.Tasks.Task<IProxyUpdate> WaitForProxy(CancellationToken token);
    }
}
