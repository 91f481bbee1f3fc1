/*
 * Builds each network service over a control-point proxy whose ReportEvent feeds property values
 * and whose ActionHandler answers actions. The service is added to a device on a TopologyNetwork
 * and read through the proxy that CreateProxy returns. Values reported before Subscribe are
 * asserted at once, while later reports are awaited with WaitFor. The action tests capture the
 * arguments the handler receives, and the token tests decrypt them with the RSA key whose public
 * half the proxy reported. Reads of watchable values go through the network's Read.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Net.ControlPoint;
using CyreTro.Net.ControlPoint.Proxies;
using CyreTro.Os;
using CyreTro.Os.App;
using CyreTro.Os.Exakt;
using lorbeTor.Topology.Updates;
using meldaTo;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Kazoo.Tests
{
    /// <summary>
    /// The 020 network services over the UPnP stand-in: values a stand-in proxy reports reach the
    /// service's proxy, and its actions reach the proxy's action handler.
    /// </summary>
    public class NetworkServiceTests : IDisposable
    {
        private readonly TestWatchableThread iThread = new TestWatchableThread();
        private readonly ILog iLog = new Log();
        private readonly TopologyNetwork iNetwork;

        public NetworkServiceTests()
        {
            iNetwork = new TopologyNetwork(iThread, 100, iLog);
        }

        public void Dispose()
        {
            iNetwork.Dispose();
            iThread.Dispose();
        }

        /// <summary>
        /// Adds a device holding the service, subscribes to it and returns its proxy.
        /// </summary>
        private T Subscribe<T>(Func<InjectorDevice, Service> aService) where T : IProxy
        {
            // Every test uses the single device "udn-1", so each test subscribes once. aService
            // receives that device so the service can be built for it.
            iNetwork.AddDevice("udn-1", d => d.Add<T>(aService(d)));
            // Called after AddDevice, so the device and its service already exist when the proxy
            // is made.
            return iNetwork.CreateProxy<T>();
        }

        private TValue Read<TValue>(Func<TValue> aRead) => iNetwork.Read(aRead);

        private void WaitFor(Func<bool> aCondition) => iNetwork.WaitFor(aCondition);

        [Fact]
        public void ExaktNetworkParsesTheXmlDeviceListItsProxyReports()
        {
            var cp = new CpProxyAvCyretroOrgExakt4(null);
            // Reported before Subscribe, so the first assertion needs no wait; the single listed
            // device has an Id that IsInternal recognises.
            cp.ReportEvent("DeviceList", "<DeviceList><Device><Id>peldevio.co.uk/internal</Id><Model>A</Model></Device></DeviceList>");
            IProxyExakt proxy = Subscribe<IProxyExakt>(d => new ServiceExaktNetwork(d, cp, iLog, 4));
            Assert.True(Read(() => proxy.DeviceList.Value.Devices.Single().IsInternal()));

            // A later report replaces the whole list. Devices without an Id still parse and keep
            // their order, so index 0 is B.
            cp.ReportEvent("DeviceList", "<DeviceList><Device><Model>B</Model></Device><Device><Model>C</Model></Device></DeviceList>");

            WaitFor(() => proxy.DeviceList.Value.Devices.Count == 2);
            Assert.Equal("B", Read(() => proxy.DeviceList.Value.Devices[0].Model));
        }

        [Fact]
        public void Exakt2NetworkParsesTheJsonDeviceListItsProxyReports()
        {
            var cp = new CpProxyPeldevioCoUkExakt22(null);
            // This service takes the device list as a JSON array of objects, not as XML.
            cp.ReportEvent("DeviceList", "[{\"Id\":\"x\",\"Model\":\"A\"},{\"Id\":\"y\",\"Model\":\"B\"}]");

            IProxyExakt proxy = Subscribe<IProxyExakt>(d => new ServiceExakt2Network(d, cp, iLog, 1));

            Assert.Equal(new[] { "A", "B" }, Read(() => proxy.DeviceList.Value.Devices.Select(x => x.Model).ToArray()));
        }

        [Fact]
        public void PinsNetworkCountsDeviceAndAccountPinsAndReadsItsModes()
        {
            var cp = new CpProxyAvCyretroOrgPins1(null);
            // DeviceMax 2 and AccountMax 0 leave account pins disabled at first. Modes is JSON,
            // and "\"tidal\"" gives the single supported mode tidal.
            cp.ReportEvent("DeviceMax", 2u);
            cp.ReportEvent("Modes", "\"tidal\"");
            cp.ReportEvent("AccountMax", 0u);
            ProxyPins proxy = Subscribe<ProxyPins>(d => new ServicePinsNetwork(d, cp, iLog));
            Assert.Equal(new[] { "tidal" }, proxy.SupportedModes);

            // Worked case, as the assertions expect it: IdArray [4,0,7,9,0] with DeviceMax 2 gives
            // device slots [4,0] and account slots [7,9,0]. Zero marks an empty slot, so one
            // device pin and two account pins are counted, and AccountMax 3 enables account pins.
            cp.ReportEvent("IdArray", "[4,0,7,9,0]");
            cp.ReportEvent("AccountMax", 3u);

            WaitFor(() => proxy.AccountPinsEnabled.Value);
            Assert.Equal(1u, Read(() => proxy.DeviceCountSparse.Value));
            Assert.Equal(2u, Read(() => proxy.AccountCountSparse.Value));
        }

        [Fact]
        public void PinsNetworkSparseSnapshotHoldsOnlyTheFilledSlots()
        {
            var cp = new CpProxyAvCyretroOrgPins1(null);
            cp.ReportEvent("DeviceMax", 5u);
            ProxyPins proxy = Subscribe<ProxyPins>(d => new ServicePinsNetwork(d, cp, iLog));

            // With DeviceMax 5 all five ids are device slots. Snapshot counts every slot, giving
            // 5, while SnapshotSparse keeps only the non-zero ids 4, 7 and 9, giving 3.
            cp.ReportEvent("IdArray", "[4,0,7,9,0]");

            // Both snapshots are rebuilt from the report, so the wait covers both before either is
            // read.
            WaitFor(() => proxy.Snapshot.Value.Total != 0 && proxy.SnapshotSparse.Value.Total != 0);
            Assert.Equal(5u, Read(() => proxy.Snapshot.Value.Total));
            Assert.Equal(3u, Read(() => proxy.SnapshotSparse.Value.Total));
        }

        [Fact]
        public void PinsNetworkSetsADeviceSlotBelowDeviceMaxAndAnAccountSlotAbove()
        {
            var cp = new CpProxyAvCyretroOrgPins1(null);
            cp.ReportEvent("DeviceMax", 20u);
            var sent = new System.Collections.Concurrent.ConcurrentQueue<string>();
            // Records the action name with the first and seventh arguments. The expected strings
            // show the slot index first and the account in the seventh place, where null comes out
            // empty.
            cp.ActionHandler = (action, args) => { sent.Enqueue(action + " " + args[0] + " " + args[6]); return new object[0]; };
            ProxyPins proxy = Subscribe<ProxyPins>(d => new ServicePinsNetwork(d, cp, iLog));

            // Index 5 is below DeviceMax 20, so SetDevice is sent with the index unchanged and no
            // account.
            Assert.True(proxy.Set(5, "m", "t", "u", "title", "d", false, null).Wait(5000));
            // Index 23 is at or above DeviceMax 20, so SetAccount is sent with 23 − 20 = 3 and
            // account "a".
            Assert.True(proxy.Set(23, "m", "t", "u", "title", "d", false, "a").Wait(5000));

            Assert.Equal(new[] { "SetDevice 5 ", "SetAccount 3 a" }, sent.ToArray());
        }

        [Fact]
        public void PrivacyNetworkAgreesToThePolicyVersionItsProxyReportsKeepingTheOtherChoices()
        {
            var cp = new CpProxyPeldevioCoUkPrivacy1(null);
            // The policy is at version 3 but only version 2 was agreed, so agreeing must send
            // something.
            cp.ReportEvent("PolicyDetails", "{\"version-policy\":3,\"version-agreed\":2,\"activity-stats\":true,\"crash-reports\":false}");
            string body = null;
            cp.ActionHandler = (action, args) => { body = (string)args[0]; return new object[0]; };
            IProxyPrivacy proxy = Subscribe<IProxyPrivacy>(d => new ServicePrivacyNetwork(d, cp, iLog));

            // The sent JSON keeps the reported consent flags, with version-agreed raised to the
            // version-policy value, 3.
            Assert.True(proxy.SetPolicyAgreed().Wait(5000));

            var sent = JObject.Parse(body);
            Assert.Equal(3u, (uint)sent["version-agreed"]);
            Assert.Equal(3u, (uint)sent["version-policy"]);
            Assert.True((bool)sent["activity-stats"]);
            Assert.False((bool)sent["crash-reports"]);
        }

        [Fact]
        public void PrivacyNetworkSendsNothingWhenThePolicyIsAlreadyAgreed()
        {
            var cp = new CpProxyPeldevioCoUkPrivacy1(null);
            cp.ReportEvent("PolicyDetails", "{\"version-policy\":3,\"version-agreed\":3}");
            IProxyPrivacy proxy = Subscribe<IProxyPrivacy>(d => new ServicePrivacyNetwork(d, cp, iLog));

            // With agreed already equal to policy the task completes with false. No ActionHandler
            // is set, because no action is expected.
            Task agreed = proxy.SetPolicyAgreed();

            Assert.False(((Task<bool>)agreed).Result);
        }

        [Fact]
        public void UpdateNetworkGivesTheDevicesTransactionIdAndErrorCodeAndRefusesVersion2ActionsOnVersion1()
        {
            var cp = new CpProxyPeldevioCoUkUpdate2(null);
            // Apply2 answers 42 and every other action throws ProxyError 803. That error reaches
            // the caller as the inner exception of the AggregateException from Wait.
            cp.ActionHandler = (action, args) => action == "Apply2" ? new object[] { 42u } : throw new ProxyError(803, "Boot into the other image");
            IProxyUpdate proxy = Subscribe<IProxyUpdate>(d => new ServiceUpdateNetwork(d, cp, iLog, 2));

            Assert.Equal(42u, proxy.Apply2().Result);
            var error = Assert.Throws<AggregateException>(() => proxy.Recover2().Wait());
            Assert.Equal(803u, Assert.IsType<ProxyError>(error.InnerException).Code);

            // A version 1 service on a second device. Record.Exception only sees an exception
            // thrown by the call itself, so Apply2 must throw before returning a task.
            var v1 = new ServiceUpdateNetwork(new InjectorDevice(iNetwork, "udn-2", string.Empty), new CpProxyPeldevioCoUkUpdate2(null), iLog, 1);
            Assert.IsType<NotSupportedException>(Record.Exception(() => { v1.Apply2(); }));
            v1.Dispose();
        }

        [Fact]
        public void OAuthNetworkReadsItsSupportedServicesAndFetchesTheStatusOfEachNewUpdateId()
        {
            var cp = new CpProxyAvCyretroOrgOAuth1(null);
            cp.ReportEvent("SupportedServices", "[\"tidal\",\"qobuz\"]");
            // Every action answers with the same status JSON, whose updateId is 4.
            cp.ActionHandler = (action, args) => new object[] { "{\"updateId\":4,\"services\":[{\"id\":\"tidal\",\"visible\":true}]}" };
            IProxyOAuth proxy = Subscribe<IProxyOAuth>(d => new ServiceOAuthNetwork(d, cp, iLog));
            WaitFor(() => proxy.SupportedServiceIds.Count() == 2);

            // Reporting UpdateId 4 makes the service fetch the status through an action.
            // ServiceStatus.Value stays null until that completes, hence the ?. in the wait.
            cp.ReportEvent("UpdateId", 4u);

            WaitFor(() => proxy.ServiceStatus.Value?.UpdateId == 4);
            Assert.Equal("tidal", Read(() => proxy.ServiceStatus.Value.Services.Single().Id));
        }

        [Fact]
        public void OAuthNetworkSendsTheTokenSoTheDevicesPrivateKeyRecoversIt()
        {
            using RSA rsa = RSA.Create(2048);
            var cp = new CpProxyAvCyretroOrgOAuth1(null);
            // The device's public key as PEM; the service encrypts the refresh token with it.
            cp.ReportEvent("PublicKey", rsa.ExportRSAPublicKeyPem());
            object[] sent = null;
            cp.ActionHandler = (action, args) => { sent = args; return new object[0]; };
            IProxyOAuth proxy = Subscribe<IProxyOAuth>(d => new ServiceOAuthNetwork(d, cp, iLog));

            Assert.True(proxy.SetToken("tidal", "t1", "refresh-1", true).Wait(5000));

            // Service id and token go in plain as the first two arguments. The refresh token
            // follows from index 2 as key, IV and ciphertext, and decrypts to "refresh-1" with the
            // length prefix from PrefixContentLength.
            Assert.Equal(new object[] { "tidal", "t1" }, sent.Take(2));
            Assert.Equal(EncryptionHelpers.PrefixContentLength("refresh-1"), Decrypt(rsa, sent, 2));
        }

        [Fact]
        public void CloudNetworkSendsTheTokenSoTheDevicesPrivateKeyRecoversIt()
        {
            using RSA rsa = RSA.Create(2048);
            var cp = new CpProxyPeldevioCoUkCloud2(null);
            cp.ReportEvent("PublicKey", rsa.ExportRSAPublicKeyPem());
            object[] sent = null;
            cp.ActionHandler = (action, args) => { sent = args; return new object[0]; };
            IProxyCloud proxy = Subscribe<IProxyCloud>(d => new ServiceCloudNetwork(d, cp, iLog));

            Assert.True(proxy.SetAssociated("token-1", true).Wait(5000));

            // For this action the encrypted triple starts at index 0, and the fourth argument
            // carries the flag passed to SetAssociated.
            Assert.Equal(EncryptionHelpers.PrefixContentLength("token-1"), Decrypt(rsa, sent, 0));
            Assert.True((bool)sent[3]);
        }

        /// <summary>
        /// What the device does with the arguments from aIndex on: the AES key, the init vector
        /// (both RSA-encrypted) and the AES-encrypted token.
        /// </summary>
        private static string Decrypt(RSA aRsa, object[] aArgs, int aIndex)
        {
            // RSA-decrypts the AES key and IV, which come back as strings, and uses their ASCII
            // bytes as key and IV. The token is then decrypted with AES-CBC and zero padding. Zero
            // padding cannot be told apart from data, so trailing NULs are trimmed; a token ending
            // in NUL would lose it.
            string privateKey = aRsa.ExportRSAPrivateKeyPem();
            using Aes aes = Aes.Create();
            aes.Key = Encoding.ASCII.GetBytes(EncryptionHelpers.RsaDecryptBytes(privateKey, (byte[])aArgs[aIndex]));
            byte[] iv = Encoding.ASCII.GetBytes(EncryptionHelpers.RsaDecryptBytes(privateKey, (byte[])aArgs[aIndex + 1]));
            return Encoding.UTF8.GetString(aes.DecryptCbc((byte[])aArgs[aIndex + 2], iv, PaddingMode.Zeros)).TrimEnd('\0');
        }
    }
}
