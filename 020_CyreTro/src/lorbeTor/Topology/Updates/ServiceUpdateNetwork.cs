/*
 * Update service backed by a network control-point proxy. The constructor registers handlers for
 * the initial event and for software and executor status changes, and also for job status changes
 * when the version is at least 2. OnSubscribe starts the proxy subscription and returns a task
 * that HandleInitialEvent completes. Each change handler reads the status JSON from the proxy,
 * parses it, and schedules the watchable update on the device network. That update runs only while
 * the service is subscribed and not disposed. Each action wraps the proxy's Begin/End pair in a
 * TaskCompletionSource and logs any fault under the action's name.
 */
using static CyreTro.Net.ControlPoint.CpProxy;
using CyreTro.Net.ControlPoint.Proxies;
using CyreTro.Os;
using CyreTro.Os.App;
using System;
using meldaTo;

using System.Threading.Tasks;

namespace lorbeTor.Topology.Updates
{
  public class ServiceUpdateNetwork : ServiceUpdate
  {
    private readonly ICpProxyPeldevioCoUkUpdate2 service;
    /// <summary>
    /// Gates watchable updates: set in OnSubscribe and cleared in OnUnsubscribe, so status changes
    /// that arrive after unsubscribing are dropped.
    /// </summary>
    private bool isSubscribed;
    /// <summary>
    /// Non-null only while a subscription is pending or active. It is created before Subscribe is
    /// called so HandleInitialEvent can complete it.
    /// </summary>
    private TaskCompletionSource<bool> subscribedTaskSource;

    public ServiceUpdateNetwork(IInjectorDevice device, ICpProxyPeldevioCoUkUpdate2 service, ILog log, uint serviceVersion) : base(device, log, serviceVersion)
    {
      this.service = service;
      this.service.SetPropertyInitialEvent(HandleInitialEvent);

      if (SupportsV2)
      {
        // For versions below 2 no job handler is registered, so JobStatus keeps the empty default
        // set by the base constructor.
        this.service.SetPropertyJobStatusChanged(HandleJobStatusChanged);
      }

      this.service.SetPropertySoftwareStatusChanged(HandleSoftwareStatusChanged);
      this.service.SetPropertyExecutorStatusChanged(HandleExecutorStatusChanged);
    }

    protected override Task OnSubscribe()
    {
      // Only one subscription at a time. OnUnsubscribe resets this to null so the next OnSubscribe
      // passes.
      Do.Assert(subscribedTaskSource == null);
      subscribedTaskSource = new TaskCompletionSource<bool>();
      service.Subscribe();
      isSubscribed = true;
      return subscribedTaskSource.Task;
    }

    protected override void OnCancelSubscribe()
    {
      if (subscribedTaskSource != null)
      {
        // TrySetCanceled has no effect if the initial event has already completed the task.
        subscribedTaskSource.TrySetCanceled();
      }
    }

    protected override void OnUnsubscribe()
    {
      service?.Unsubscribe();
      // Clearing the source and the flag returns the service to its unsubscribed state for a later
      // OnSubscribe.
      subscribedTaskSource = null;
      isSubscribed = false;
    }

    public override Task Apply()
    {
      return PerformActionOnServiceSafely(
        a => service.BeginApply(a),
        service.EndApply,
        "ServiceUpdate.Apply");
    }

    public override Task<uint> Apply2()
    {
      // The version check throws before any network call, so no Begin call is made on a version 1
      // service.
      EnsureServiceVersionOfAtLeast(2);
      return GetTransactionIdFromServiceSafely(
        a => service.BeginApply2(a),
        ptr =>
        {
          // The End call writes the transaction id through its out parameter, and that id becomes
          // the task's result.
          uint transactionId = 0;
          service.EndApply2(ptr, out transactionId);
          return transactionId;
        },
        "ServiceUpdate.Apply2");
    }

    public override Task CheckNow()
    {
      return PerformActionOnServiceSafely(
        a => service.BeginCheckNow(a),
        service.EndCheckNow,
        "ServiceUpdate.CheckNow");
    }

    public override Task PushManifest(string manifestUri)
    {
      return PerformActionOnServiceSafely(
        a => service.BeginPushManifest(manifestUri, a),
        service.EndPushManifest,
        "ServiceUpdate.PushManifest");
    }

    public override Task<uint> PushManifest2(string manifestUri)
    {
      EnsureServiceVersionOfAtLeast(2);
      return GetTransactionIdFromServiceSafely(
        a => service.BeginPushManifest2(manifestUri, a),
        ptr =>
        {
          uint transactionId = 0;
          service.EndPushManifest2(ptr, out transactionId);
          return transactionId;
        },
        "ServiceUpdate.PushManifest2");
    }

    public override Task Recover()
    {
      return PerformActionOnServiceSafely(
        a => service.BeginRecover(a),
        service.EndRecover,
        "ServiceUpdate.Recover");
    }

    public override Task<uint> Recover2()
    {
      EnsureServiceVersionOfAtLeast(2);
      return GetTransactionIdFromServiceSafely(
        a => service.BeginRecover2(a),
        ptr =>
        {
          uint transactionId = 0;
          service.EndRecover2(ptr, out transactionId);
          return transactionId;
        },
        "ServiceUpdate.Recover2"
      );
    }

    private void HandleInitialEvent()
    {
      disposeHandler.WhenNotDisposed(() =>
      {
        // The check skips SetResult when OnCancelSubscribe has already canceled the task, because
        // SetResult on a canceled source throws InvalidOperationException.
        if (!subscribedTaskSource.Task.IsCanceled)
        {
          subscribedTaskSource.SetResult(true);
        }
      });
    }

    private void HandleSoftwareStatusChanged()
    {
      disposeHandler.WhenNotDisposed(() =>
      {
        // The JSON is read and parsed in the proxy's callback. Only the watchable update is
        // scheduled on the device network. The disposal and subscription checks are repeated
        // inside the scheduled work because either may have changed before it runs.
        var json = service.PropertySoftwareStatus();
        ISoftwareStatus softwareStatus = SoftwareStatusFactory.Create(json);

        Device.Network.Schedule(() =>
        {
          disposeHandler.WhenNotDisposed(() =>
          {
            if (isSubscribed)
            {
              watchableSoftwareStatus.Update(softwareStatus);
            }
          });
        });
      });
    }

    private void HandleExecutorStatusChanged()
    {
      disposeHandler.WhenNotDisposed(() =>
      {
        var json = service.PropertyExecutorStatus();
        IExecutorStatus executorStatus = ExecutorStatusFactory.Create(json);

        Device.Network.Schedule(() =>
        {
          disposeHandler.WhenNotDisposed(() =>
          {
            if (isSubscribed)
            {
              watchableExecutorStatus.Update(executorStatus);
            }
          });
        });
      });
    }

    /// <summary>
    /// Same pattern as the software handler. It is wired up only when SupportsV2 is true.
    /// </summary>
    private void HandleJobStatusChanged()
    {
      disposeHandler.WhenNotDisposed(() =>
      {
        var json = service.PropertyJobStatus();
        IJobStatus jobStatus = JobStatusFactory.Create(json);

        Device.Network.Schedule(() =>
        {
          disposeHandler.WhenNotDisposed(() =>
          {
            if (isSubscribed)
            {
              watchableJobStatus.Update(jobStatus);
            }
          });
        });
      });
    }

    private void EnsureServiceVersionOfAtLeast(uint minimumSupportedVersion)
    {
      // For example, serviceVersion 1 with a minimum of 2 throws, and the message carries both
      // numbers.
      if (serviceVersion < minimumSupportedVersion)
      {
        throw new NotSupportedException(
          $"Service doesn't this method. Requires service version >= {minimumSupportedVersion} but has {serviceVersion}");
      }
    }

    private Task PerformActionOnServiceSafely(
      Action<CallbackAsyncComplete> beginAction,
      Action<IntPtr> endAction,
      string logPrefix)
    {
      var tcs = new TaskCompletionSource<bool>();

      // The proxy calls this callback when the operation finishes. The End call inside it either
      // completes the task or turns the End call's exception into a faulted task.
      beginAction(ptr =>
      {
        try
        {
          endAction(ptr);
          tcs.SetResult(true);
        }
        catch (Exception e)
        {
          tcs.SetException(e);
        }
      });

      // Logs only faulted tasks, under logPrefix. The returned task is still the tcs task, so
      // callers also see the exception.
      tcs.Task.ContinueWith(t => this.Write($"{logPrefix}", t.Exception), TaskContinuationOptions.OnlyOnFaulted);

      return tcs.Task;
    }

    private Task<uint> GetTransactionIdFromServiceSafely(
      Action<CallbackAsyncComplete> beginAction,
      Func<IntPtr, uint> endAction,
      string logPrefix)
    {
      var tcs = new TaskCompletionSource<uint>();

      // Same as PerformActionOnServiceSafely, except the task's result is the uint that endAction
      // returns.
      beginAction(ptr =>
      {
        try
        {
          var transactionId = endAction(ptr);
          tcs.SetResult(transactionId);
        }
        catch (Exception e)
        {
          tcs.SetException(e);
        }
      });

      tcs.Task.ContinueWith(t => this.Write($"{logPrefix}", t.Exception), TaskContinuationOptions.OnlyOnFaulted);

      return tcs.Task;
    }

    public override void Dispose()
    {
      // The base Dispose releases the watchables before the proxy itself is disposed.
      base.Dispose();
      service.Dispose();
    }
  }
}
