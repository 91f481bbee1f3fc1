/*
 * Abstract base for an update service. It owns the service version and three watchable statuses:
 * job, software and executor. The constructor seeds each watchable with its factory's result for
 * empty input (an empty job list, and Unknown software and executor status), so watchers have a
 * value before any change event arrives. Subclasses implement the actions and push new statuses
 * through the protected watchables. Dispose disposes and nulls each watchable before calling the
 * base Dispose.
 */
using CyreTro.Os;
using CyreTro.Os.App;
using System.Threading.Tasks;
using meldaTo;

namespace lorbeTor.Topology.Updates
{
  public abstract class ServiceUpdate : Service
  {
    /// <summary>
    /// Version reported by the remote service. It decides SupportsV2 and which methods a subclass
    /// allows.
    /// </summary>
    protected readonly uint serviceVersion;
    protected Watchable<IJobStatus> watchableJobStatus;
    protected Watchable<ISoftwareStatus> watchableSoftwareStatus;
    protected Watchable<IExecutorStatus> watchableExecutorStatus;

    public abstract Task Apply();
    public abstract Task<uint> Apply2();
    public abstract Task CheckNow();
    public abstract Task PushManifest(string manifestUri);
    public abstract Task<uint> PushManifest2(string manifestUri);
    public abstract Task Recover();
    public abstract Task<uint> Recover2();

    protected ServiceUpdate(IInjectorDevice device, ILog log, uint serviceVersion) : base(device, log)
    {
      this.serviceVersion = serviceVersion;
      this.watchableJobStatus = new Watchable<IJobStatus>(device.Network, "JobStatus", JobStatusFactory.Create(string.Empty));
      this.watchableSoftwareStatus = new Watchable<ISoftwareStatus>(device.Network, "SoftwareStatus", SoftwareStatusFactory.Create(string.Empty));
      this.watchableExecutorStatus = new Watchable<IExecutorStatus>(device.Network, "ExecutorStatus", ExecutorStatusFactory.Create(string.Empty));
    }

    /// <summary>
    /// True for version 2 and above. Versions 0 and 1 give false.
    /// </summary>
    public bool SupportsV2 => serviceVersion > 1U;
    public IWatchable<IJobStatus> JobStatus => watchableJobStatus;
    public IWatchable<ISoftwareStatus> SoftwareStatus => watchableSoftwareStatus;
    public IWatchable<IExecutorStatus> ExecutorStatus => watchableExecutorStatus;

    public override IProxy OnCreate(IDevice device)
    {
      return new ProxyUpdate(this, device);
    }

    /// <summary>
    /// Setting each field to null after disposing it makes a second Dispose skip it through the ?.
    /// operator.
    /// </summary>
    public override void Dispose()
    {
      watchableJobStatus?.Dispose();
      watchableJobStatus = null;

      watchableSoftwareStatus?.Dispose();
      watchableSoftwareStatus = null;

      watchableExecutorStatus?.Dispose();
      watchableExecutorStatus = null;

      base.Dispose();
    }
  }
}
