/*
 * Per-device proxy that forwards every update property and call to the shared ServiceUpdate it
 * wraps. It returns the service's own tasks and watchables, so all proxies of one service observe
 * the same status objects.
 */
using CyreTro.Os;
using CyreTro.Os.App;
using System;
using System.Threading.Tasks;

namespace lorbeTor.Topology.Updates
{
  public class ProxyUpdate : Proxy<ServiceUpdate>, IProxyUpdate
  {
    public ProxyUpdate(ServiceUpdate service, IDevice device) : base(service, device)
    {
    }

    /// <summary>
    /// Callers should check this before using the methods ending in 2, because ServiceUpdateNetwork
    /// throws NotSupportedException for them when the service version is below 2.
    /// </summary>
    public bool SupportsV2 => this.service.SupportsV2;

    public IWatchable<IJobStatus> JobStatus => this.service.JobStatus;

    public IWatchable<ISoftwareStatus> SoftwareStatus => this.service.SoftwareStatus;

    public IWatchable<IExecutorStatus> ExecutorStatus => this.service.ExecutorStatus;

    public Task Apply()
    {
      return service.Apply();
    }

    /// <summary>
    /// Returns the service's uint result: the transaction id read from the End call in
    /// ServiceUpdateNetwork.
    /// </summary>
    public Task<uint> Apply2()
    {
      return service.Apply2();
    }

    public Task CheckNow()
    {
      return service.CheckNow();
    }

    public Task PushManifest(string manifestUri)
    {
      return service.PushManifest(manifestUri);
    }

    public Task<uint> PushManifest2(string manifestUri)
    {
      return service.PushManifest2(manifestUri);
    }

    public Task Recover()
    {
      return service.Recover();
    }

    public Task<uint> Recover2()
    {
      return service.Recover2();
    }

    #region IProxy implementation

    /// <summary>
    /// Explicit interface members route IProxy.Device and IDisposable.Dispose to the Device and
    /// Dispose of the Proxy base.
    /// </summary>
    IDevice IProxy.Device => Device;

    #endregion

    #region IDisposable implementation

    void IDisposable.Dispose() => Dispose();

    #endregion
  }
}
