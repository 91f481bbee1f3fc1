/*
 * Checks the proxy life cycle on a single injected device, udn-1. A service mock added through
 * AddDevice is reached by CreateProxy. Changes made by mock commands through iNetwork.Execute show
 * up in the proxy's watchables, read with iNetwork.Read. CountingService counts subscribes and
 * unsubscribes, so tests can prove three things: a service stays subscribed while any proxy is
 * open, a cancelled request hands out nothing, and removing the device closes its proxies only
 * once. The last test round-trips the RSA and AES helpers of EncryptionHelpers.
 */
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
    public class TopologyTests : IDisposable
    {
        private readonly TestWatchableThread iThread = new TestWatchableThread();
        private readonly ILog iLog = new Log();
        private readonly TopologyNetwork iNetwork;

        public TopologyTests()
        {
            iNetwork = new TopologyNetwork(iThread, 100, iLog);
        }

        public void Dispose()
        {
            iNetwork.Dispose();
            iThread.Dispose();
        }

        /// <summary>
        /// Plain settable IPolicyDetails, used to seed the privacy mock's starting policy.
        /// </summary>
        private class Policy : IPolicyDetails
        {
            public uint PolicyVersion { get; set; }
            public uint VersionAgreed { get; set; }
            public bool AnalyticsEnabled { get; set; }
            public bool CrashReportingEnabled { get; set; }
        }

        /// <summary>
        /// Adds a device holding the service the factory builds, on the network thread as an
        /// injector does.
        /// </summary>
        private InjectorDevice AddDevice<T>(Func<InjectorDevice, Service> aService) where T : IProxy => iNetwork.AddDevice("udn-1", d => d.Add<T>(aService(d)));

        /// <summary>
        /// The first device the network lists for T, and a proxy onto its service.
        /// </summary>
        private T CreateProxy<T>() where T : IProxy => iNetwork.CreateProxy<T>();

        private TValue Read<TValue>(Func<TValue> aRead) => iNetwork.Read(aRead);

        [Fact]
        public void DeviceGivesProxyThatReportsItsServiceState()
        {
            // The agreed version 3 equals the policy version 3, so the proxy is expected to report
            // the policy as agreed. Crash reporting is left false.
            AddDevice<IProxyPrivacy>(d => new ServicePrivacyMock(d, new Policy { PolicyVersion = 3, VersionAgreed = 3, AnalyticsEnabled = true }, iLog));

            IProxyPrivacy proxy = CreateProxy<IProxyPrivacy>();

            Assert.Equal("udn-1", proxy.Device.Udn);
            Assert.True(Read(() => proxy.PolicyAgreed.Value));
            Assert.True(Read(() => proxy.AnalyticsEnabled.Value));
            Assert.False(Read(() => proxy.CrashReportingEnabled.Value));
        }

        [Fact]
        public void PrivacyMockCommandsChangeWhatItsProxyReports()
        {
            ServicePrivacyMock service = null;
            // The agreed version 2 is behind the policy version 3, so the policy starts unagreed
            // until the "agree" command runs.
            AddDevice<IProxyPrivacy>(d => service = new ServicePrivacyMock(d, new Policy { PolicyVersion = 3, VersionAgreed = 2 }, iLog));
            IProxyPrivacy proxy = CreateProxy<IProxyPrivacy>();
            Assert.False(Read(() => proxy.PolicyAgreed.Value));

            // Mock commands run through the network, and the proxy is read afterwards.
            iNetwork.Execute(() => service.Execute(new[] { "agree" }));
            iNetwork.Execute(() => service.Execute(new[] { "set-analytics", "true" }));

            Assert.True(Read(() => proxy.PolicyAgreed.Value));
            Assert.True(Read(() => proxy.AnalyticsEnabled.Value));
        }

        [Fact]
        public void CloudMockAssociationStatusCommandChangesWhatItsProxyReports()
        {
            ServiceCloudMock service = null;
            // Starts as NotAssociated. The "associationstatus" command then sets the string the
            // proxy reports.
            AddDevice<IProxyCloud>(d => service = new ServiceCloudMock(d, EAssociationState.NotAssociated.ToString(), iLog));
            IProxyCloud proxy = CreateProxy<IProxyCloud>();
            Assert.Equal("NotAssociated", Read(() => proxy.AssociationStatus.Value));

            iNetwork.Execute(() => service.Execute(new[] { "associationstatus", "Associated" }));

            Assert.Equal("Associated", Read(() => proxy.AssociationStatus.Value));
        }

        /// <summary>
        /// Counts its subscribes and unsubscribes.
        /// </summary>
        private class CountingService : Service
        {
            public int Subscribes;
            public int Unsubscribes;
            /// <summary>
            /// Returned by OnSubscribe. A test swaps in an unfinished task to hold the subscription
            /// open.
            /// </summary>
            public Task Subscribing = Task.CompletedTask;

            public CountingService(IInjectorDevice aDevice, ILog aLog) : base(aDevice, aLog) { }

            /// <summary>
            /// Every proxy the service creates is a CountingProxy over this service and the asking
            /// device.
            /// </summary>
            public override IProxy OnCreate(IDevice aDevice) => new CountingProxy(this, aDevice);

            protected override Task OnSubscribe()
            {
                Subscribes++;
                return Subscribing;
            }

            protected override void OnUnsubscribe()
            {
                Unsubscribes++;
            }
        }

        /// <summary>
        /// IProxy is implemented explicitly, forwarding Device and Dispose to the Proxy base.
        /// </summary>
        private class CountingProxy : Proxy<CountingService>, IProxy
        {
            public CountingProxy(CountingService aService, IDevice aDevice) : base(aService, aDevice) { }
            IDevice IProxy.Device => Device;
            void IDisposable.Dispose() => Dispose();
        }

        [Fact]
        public void ServiceIsSubscribedWhileAnyOfItsProxiesIsOpen()
        {
            CountingService service = null;
            AddDevice<CountingProxy>(d => service = new CountingService(d, iLog));

            IProxy first = CreateProxy<CountingProxy>();
            // Two open proxies on one service share one subscription.
            IProxy second = CreateProxy<CountingProxy>();
            iNetwork.Execute(() => first.Dispose());
            // Closing the first proxy leaves the second open, so nothing is unsubscribed yet.
            Assert.Equal(0, Read(() => service.Unsubscribes));
            iNetwork.Execute(() => second.Dispose());

            // Across both proxies there is exactly one subscribe and one unsubscribe.
            Assert.Equal(1, Read(() => service.Subscribes));
            Assert.Equal(1, Read(() => service.Unsubscribes));
        }

        [Fact]
        public void ProxyAskedForAndCancelledIsNotHandedOut()
        {
            // Left unfinished, so the subscription is still pending when the request is cancelled.
            var subscribing = new TaskCompletionSource<bool>();
            CountingService service = null;
            AddDevice<CountingProxy>(d => service = new CountingService(d, iLog) { Subscribing = subscribing.Task });
            var cancel = new CancellationTokenSource();
            bool called = false;
            // Asks the single device for a proxy with a callback and a token, instead of using
            // CreateProxy, so the request can be cancelled.
            iNetwork.Execute(() => iNetwork.Create<CountingProxy>().Values.Single().Create<CountingProxy>(p => called = true, cancel.Token));

            // The cancel comes before the subscribe finishes. Then both the service and the thread
            // are drained, so queued continuations have run before the asserts.
            cancel.Cancel();
            subscribing.SetResult(true);
            service.Wait();
            iThread.Wait();

            // The callback never fires, and the subscription made for the cancelled request is
            // undone exactly once.
            Assert.False(called);
            Assert.Equal(1, Read(() => service.Unsubscribes));
        }

        [Fact]
        public void RemovingDeviceClosesItsProxies()
        {
            CountingService service = null;
            InjectorDevice device = AddDevice<CountingProxy>(d => service = new CountingService(d, iLog));
            IProxy proxy = CreateProxy<CountingProxy>();
            var removed = new List<string>();
            // Watches the device list for CountingProxy and records the UDN of each removed
            // device.
            iNetwork.Execute(() => iNetwork.Create<CountingProxy>().AddWatcher(new RemoveWatcher(removed)));

            iNetwork.Remove(device);
            iThread.Wait();

            // Removal reports the device once and unsubscribes its service, closing the open
            // proxy.
            Assert.Equal(new[] { "udn-1" }, removed);
            Assert.Equal(1, Read(() => service.Unsubscribes));
            // Its holder closing it too changes nothing.
            iNetwork.Execute(() => proxy.Dispose());
            // The count stays at 1: closing the already closed proxy again does not unsubscribe a
            // second time.
            Assert.Equal(1, Read(() => service.Unsubscribes));
        }

        [Fact]
        public void SecretEncryptedForDeviceReadsBackWithItsKeys()
        {
            // Fresh 2048-bit key pair. The text is sealed with the public key in
            // SubjectPublicKeyInfo PEM form and opened with the private key in PKCS#8 PEM form.
            using (var rsa = System.Security.Cryptography.RSA.Create(2048))
            {
                byte[] sealedKey = EncryptionHelpers.RsaEncryptString(rsa.ExportSubjectPublicKeyInfoPem(), "0123456789abcdef");
                Assert.Equal("0123456789abcdef", EncryptionHelpers.RsaDecryptBytes(rsa.ExportPkcs8PrivateKeyPem(), sealedKey));
            }

            // The helper takes its 16-character key and IV as strings. The test decrypts with the
            // same strings as ASCII bytes.
            byte[] token = EncryptionHelpers.AesEncryptString("0123456789abcdef", "fedcba9876543210", EncryptionHelpers.PrefixContentLength("tok\u00e9n"));
            using (var aes = System.Security.Cryptography.Aes.Create())
            {
                aes.Key = System.Text.Encoding.ASCII.GetBytes("0123456789abcdef");
                // CBC with zero padding, so the clear text ends in NUL characters, which the
                // length prefix lets the reader cut off.
                string clear = System.Text.Encoding.UTF8.GetString(aes.DecryptCbc(token, System.Text.Encoding.ASCII.GetBytes("fedcba9876543210"), System.Security.Cryptography.PaddingMode.Zeros));
                // The first eight characters are read as a hexadecimal length.
                int length = Convert.ToInt32(clear.Substring(0, 8), 16);
                // That length counts UTF-8 bytes. "tokén" is 6 bytes because é takes two, so only
                // a prefix reading 6 gives back the text with no padding.
                Assert.Equal("tok\u00e9n", System.Text.Encoding.UTF8.GetString(System.Text.Encoding.UTF8.GetBytes(clear.Substring(8)), 0, length));
            }
        }

        /// <summary>
        /// Records only removals. Every other callback is ignored.
        /// </summary>
        private class RemoveWatcher : IUnorderedWatcher<IDevice>
        {
            private readonly List<string> iRemoved;
            public RemoveWatcher(List<string> aRemoved) { iRemoved = aRemoved; }
            public void UnorderedOpen() { }
            public void UnorderedInitialised() { }
            public void UnorderedAdd(IDevice aItem) { }
            public void UnorderedRemove(IDevice aItem) { iRemoved.Add(aItem.Udn); }
            public void UnorderedClose() { }
        }
    }
}
