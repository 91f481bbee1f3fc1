/*
 * Base for a single setting stored under one key in a config-app service reached through an
 * IProxyConfigApp. It caches the last known value and republishes it, together with a
 * requires-reboot flag, through watchables updated on the given thread. UpdateProxy is the entry
 * point: it cancels pending continuations, lets the subclass load metadata through OnProxyUpdated,
 * and then refreshes the value. CommitChange checks state, difference and validity before writing
 * the value to the service as a string. Subclasses supply parsing, validation, comparison and
 * metadata handling through the four abstract methods.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

using CyreTro.Os.App;
using meldaTo;

namespace teldaBex.DeviceConfiguration.ConfigurationValues
{
    internal abstract class ConfigurationValueBase<T> : IConfigurationValueInternal<T>
    {
        protected readonly IWatchableThread thread;
        /// <summary>
        /// Guards continuation bodies and scheduled watchable updates so they are skipped after
        /// Dispose.
        /// </summary>
        protected readonly DisposeHandler disposeHandler;
        protected readonly meldaTo.ILog log;

        public ConfigurationValueBase(string keyId, IWatchableThread thread, meldaTo.ILog log, T initialValue)
        {
            this.log = log;
            this.thread = thread;

            SettingKey = keyId;

            disposeHandler = new DisposeHandler();
            cancellationTokenSource = new CancellationTokenSource();

            this.watchableRequiresReboot = new Watchable<bool>(this.thread, "RequiresReboot", false);

            this.currentValue = initialValue;
            this.watchableCurrentValue = new Watchable<T>(this.thread, "CurrentValue", initialValue);
        }

        public string SettingKey { get; private set; }

        public IWatchable<T> CurrentValue { get => this.watchableCurrentValue; }

        public IWatchable<bool> RequiresReboot { get => this.watchableRequiresReboot; }

        public Task<bool> RefreshCurrentValue()
        {
            // Without a proxy or after disposal the call fails at once with a faulted task, and no
            // service request is made.
            if (disposed)
                return Task.FromException<bool>(new ObjectDisposedException($"Attempting to refresh value for '{SettingKey}' after this has been disposed."));

            if (proxyConfigApp == null)
                return Task.FromException<bool>(new ProxyNotPresentException(
                    $"Attempting to refresh value for '{SettingKey}' without a proxy"));

            var valueTask = proxyConfigApp.GetValue(SettingKey);
            // The token is replaced on every proxy change. With NotOnCanceled, a read from an old
            // proxy ends as a cancelled task and cannot overwrite the value from the new proxy.
            return valueTask.ContinueWith((t) =>
            {
                // This stays false unless the body given to WhenNotDisposed runs and the read
                // succeeded, so a faulted read returns false instead of faulting.
                bool wasSuccess = false;
                disposeHandler.WhenNotDisposed(() =>
                {
                    if (t.IsFaulted)
                    {
                        var baseEx = t.Exception.GetBaseException();
                        log.With("ConfigurationValueBase", $"RefreshCurrentValue~{SettingKey}")
                            .Write("Failed to get value from service.", baseEx);
                    }
                    else
                    {
                        var value = ParseValue(t.Result);
                        SetCurrentValue(value);
                        wasSuccess = true;
                    }
                });

                return wasSuccess;
            }, cancellationTokenSource.Token, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        /// <summary>
        /// The checks run in order: disposed, no proxy, unchanged, invalid. Each failure is a
        /// faulted task with its own exception type. Example: with "Kitchen" cached, committing
        /// "Kitchen" raises ValueUnchangedException and no service call is made.
        /// </summary>
        public Task<bool> CommitChange(T newValue)
        {
            if (disposed)
                return Task.FromException<bool>(new ObjectDisposedException($"Attempting to commit value for '{SettingKey}' after this has been disposed."));

            if (proxyConfigApp == null)
                return Task.FromException<bool>(new ProxyNotPresentException(
                    $"Attempting to commit value for '{SettingKey}' without a proxy"));

            if (!DiffValues(currentValue, newValue))
                return Task.FromException<bool>(new ValueUnchangedException(
                    $"New value for '{SettingKey}' matches current value"));

            if (!Validate(newValue))
                return Task.FromException<bool>(new InvalidValueException(
                    $"New value ('{newValue}') for '{SettingKey}' is invalid"));

            // The value is sent as newValue.ToString(); an int 1 becomes "1", which ParseValue
            // reads back on the next refresh.
            return proxyConfigApp.SetValue(SettingKey, newValue.ToString()).ContinueWith((t) => 
            {
                if (t.IsCanceled)
                {
                    // If this has been cancelled don't attempt to update anything, just fail. 
                    return false;
                }

                if (t.IsFaulted)
                {
                    var baseEx = t.Exception.GetBaseException();
                    log.With("ConfigurationValueBase", $"RefreshCurrentValue~{SettingKey}")
                        .Write("Failed to set new value.", baseEx);
                    return false;
                }

                // The cache is updated only after the service accepted the write, so DiffValues
                // compares against the last confirmed value.
                SetCurrentValue(newValue);
                return true;
            }, cancellationTokenSource.Token);
        }

        public void UpdateProxy(IProxyConfigApp newProxy)
        {
            // The same reference returns early, so no token is cancelled and no refresh is
            // repeated.
            if (proxyConfigApp == newProxy)
                return;

            proxyConfigApp = newProxy;
            if (cancellationTokenSource != null)
            {
                // Cancelling drops continuations still pending from the previous proxy. A fresh
                // source is created even when the new proxy is null, so later calls always have a
                // live token.
                cancellationTokenSource.Cancel();
                cancellationTokenSource.Dispose();
            }

            cancellationTokenSource = new CancellationTokenSource();

            // The subclass metadata fetch starts before the value refresh, and both use the new
            // token.
            OnProxyUpdated(proxyConfigApp);

            if (proxyConfigApp != null)
            {
                // Refresh values on setting new proxy.
                RefreshCurrentValue();
            }
        }

        protected CancellationToken CancellationToken
        {
            // When the source is null this falls back to a token that never cancels.
            get => cancellationTokenSource != null ? cancellationTokenSource.Token : new CancellationToken(false);
        }

        protected Task<IEnumerable<IConfigurationKeyValue>> GetKeys()
        {
            if (disposed)
                return Task.FromException<IEnumerable<IConfigurationKeyValue>>(new ObjectDisposedException($"Attempting to fetch keys after this has been disposed."));

            if (proxyConfigApp == null)
                return Task.FromException<IEnumerable<IConfigurationKeyValue>>(new ProxyNotPresentException(
                    $"Attempting to fetch keys without a proxy"));

            return proxyConfigApp.GetKeys().ContinueWith((t) =>
            {
                if (t.IsFaulted)
                {
                    var baseEx = t.Exception.GetBaseException();
                    log.With("ConfigurationValueBase", $"GetKeys~{SettingKey}")
                        .Write("Failed to fetch configuration keys.", baseEx);
                    // Rethrowing the base exception faults the returned task with it. Subclass
                    // continuations marked OnlyOnRanToCompletion then skip instead of reading
                    // t.Result.
                    throw baseEx;
                }
                return t.Result;
            }, cancellationTokenSource.Token, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        protected void UpdateRequiresReboot(bool requiresReboot)
        {
            // The update runs on the watchable's thread and is skipped once disposeHandler is
            // disposed.
            thread.ScheduleWhenNotDisposed(disposeHandler, () => this.watchableRequiresReboot.Update(requiresReboot));
        }

        private void SetCurrentValue(T value)
        {
            // The cache is written at once for CommitChange's DiffValues; the watchable copy
            // catches up when the scheduled update runs.
            currentValue = value;
            thread.ScheduleWhenNotDisposed(disposeHandler, () => this.watchableCurrentValue.Update(value));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !disposed)
            {
                disposed = true;

                // The handler is disposed first, so guarded work stops before the proxy is cleared
                // and the watchables are disposed.
                disposeHandler.Dispose();

                proxyConfigApp = null;

                cancellationTokenSource.Cancel();
                cancellationTokenSource.Dispose();

                this.watchableCurrentValue.Dispose();
                this.watchableRequiresReboot.Dispose();
            }
        }

        protected abstract void OnProxyUpdated(IProxyConfigApp newProxy);
        protected abstract T ParseValue(string value);
        protected abstract bool Validate(T newValue);
        /// <summary>
        /// Returns true when the values differ; CommitChange rejects the value when this returns
        /// false.
        /// </summary>
        protected abstract bool DiffValues(T currentValue, T newValue);

        private readonly Watchable<bool> watchableRequiresReboot;
        private bool disposed;
        private T currentValue;
        private IProxyConfigApp proxyConfigApp;
        private Watchable<T> watchableCurrentValue;
        private CancellationTokenSource cancellationTokenSource;
    }
}
