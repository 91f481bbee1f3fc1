// Stand-in of a player on the network, for runs and tests: not part of the maker's library. It
// answers the Volkano, Product and Update actions that 020's services call from its own state;
// Library announces the players of the file that KAZOO_STANDIN_PLAYERS names.
// See the README's "Stand-ins".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using CyreTro.Net.ControlPoint.Proxies;

namespace CyreTro.Net.ControlPoint
{
    /// <summary>
    /// A player that Announce makes known to every device list whose service type it advertises
    /// (Attributes "Upnp.Service.&lt;domain with dashes&gt;.&lt;type&gt;" = version) and Withdraw
    /// takes away. Each proxy made on it answers from its state and reports its properties. An
    /// update started with Apply or Apply2 runs as a job from allocated to open to closed; when
    /// UpdateFails is set it closes with outcome error, else the player reboots (withdraws, takes
    /// AvailableUpdate as its software version and announces itself again) and the job closes with
    /// outcome success.
    /// </summary>
    public class StandInPlayer : ICpDevice
    {
        readonly string iUdn;
        readonly List<CpProxy> iProxies = new List<CpProxy>();
        uint iJobId;
        string iJobStatus = "{\"jobs\":[]}";
        string iExecutorStatus = "{\"status\":\"idle\"}";

        public StandInPlayer(string aUdn, string aMacAddress)
        {
            iUdn = aUdn;
            MacAddress = aMacAddress;
        }

        public Dictionary<string, string> Attributes { get; } = new Dictionary<string, string>();
        public string MacAddress { get; }
        public string ProductId { get; set; } = "";
        public string SoftwareVersion { get; set; } = "1.0";
        /// <summary>
        /// The version of the update the player offers; null when it offers none.
        /// </summary>
        public string AvailableUpdate { get; set; }
        public bool UpdateFails { get; set; }
        public string Room { get; set; } = "";
        public string Name { get; set; } = "";
        public string Model { get; set; } = "";
        public string SourceXml { get; set; } = "<SourceList/>";
        public bool Standby { get; private set; }
        public uint SourceIndex { get; private set; }

        /// <summary>
        /// The players a stand-in players file describes: a JSON array of objects with Room, Name,
        /// Model, Version (the software version), Update (the version offered, or none) and Fails
        /// (whether updating fails). The n-th player (from 1) has the UDN and product id
        /// "standin-n" and the MAC address "00:00:00:00:00:n" (n in hex); each advertises the
        /// Volkano, Product and Update (version 2) services.
        /// </summary>
        public static IList<StandInPlayer> Read(string aPath)
        {
            return JsonSerializer.Deserialize<List<Entry>>(File.ReadAllText(aPath)).Select((e, i) =>
            {
                var player = new StandInPlayer("standin-" + (i + 1), string.Format("00:00:00:00:00:{0:x2}", i + 1))
                {
                    ProductId = "standin-" + (i + 1),
                    Room = e.Room ?? "",
                    Name = e.Name ?? "",
                    Model = e.Model ?? "",
                    SoftwareVersion = e.Version ?? "1.0",
                    AvailableUpdate = e.Update,
                    UpdateFails = e.Fails
                };
                player.Attributes["Upnp.Service.peldevio-co-uk.Volkano"] = "1";
                player.Attributes["Upnp.Service.av-cyretro-org.Product"] = "1";
                player.Attributes["Upnp.Service.peldevio-co-uk.Update"] = "2";
                return player;
            }).ToList();
        }

        class Entry
        {
            public string Room { get; set; }
            public string Name { get; set; }
            public string Model { get; set; }
            public string Version { get; set; }
            public string Update { get; set; }
            public bool Fails { get; set; }
        }

        public void Announce() => CpDeviceListUpnpServiceType.Announce(this);

        public void Withdraw() => CpDeviceListUpnpServiceType.Withdraw(this);

        public string Udn() => iUdn;

        public bool GetAttribute(string aKey, out string aValue) => Attributes.TryGetValue(aKey, out aValue);

        public void AddRef()
        {
        }

        public void RemoveRef()
        {
        }

        internal void Attach(CpProxy aProxy)
        {
            aProxy.ActionHandler = Answer;
            lock (iProxies)
            {
                iProxies.Add(aProxy);
                Report(aProxy);
            }
        }

        object[] Answer(string aAction, object[] aArgs)
        {
            lock (iProxies)
            {
                switch (aAction)
                {
                    case "MacAddress": return new object[] { MacAddress };
                    case "ProductId": return new object[] { ProductId };
                    case "SoftwareVersion": return new object[] { SoftwareVersion };
                    case "BootToMain":
                    case "BootToFallback":
                    case "CheckNow": break;
                    case "SetStandby": Standby = (bool)aArgs[0]; break;
                    case "SetSourceIndex": SourceIndex = (uint)aArgs[0]; break;
                    case "Apply": StartJob(); break;
                    case "Apply2": return new object[] { StartJob() };
                    default: throw new ProxyError(401, "Invalid Action " + aAction);
                }
                iProxies.ForEach(Report);
                return new object[0];
            }
        }

        uint StartJob()
        {
            uint id = ++iJobId;
            Task.Run(() =>
            {
                SetJob(id, "allocated", "none", "prefetch_in_progress");
                SetJob(id, "open", "none", "applying");
                if (UpdateFails)
                {
                    SetJob(id, "closed", "error", "error");
                    return;
                }
                Withdraw();
                lock (iProxies)
                {
                    SoftwareVersion = AvailableUpdate ?? SoftwareVersion;
                    AvailableUpdate = null;
                }
                SetJob(id, "closed", "success", "complete");
                Announce();
            });
            return id;
        }

        void SetJob(uint aId, string aStatus, string aOutcome, string aExecutorStatus)
        {
            lock (iProxies)
            {
                iJobStatus = $"{{\"jobs\":[{{\"id\":{aId},\"status\":\"{aStatus}\",\"outcome\":\"{aOutcome}\"}}]}}";
                iExecutorStatus = $"{{\"status\":\"{aExecutorStatus}\"}}";
                iProxies.ForEach(Report);
            }
        }

        void Report(CpProxy aProxy)
        {
            if (aProxy is ICpProxyAvCyretroOrgProduct1)
            {
                aProxy.ReportEvent("ProductRoom", Room);
                aProxy.ReportEvent("ProductName", Name);
                aProxy.ReportEvent("ModelName", Model);
                aProxy.ReportEvent("SourceXml", SourceXml);
                aProxy.ReportEvent("Standby", Standby);
                aProxy.ReportEvent("SourceIndex", SourceIndex);
            }
            if (aProxy is ICpProxyPeldevioCoUkUpdate2)
            {
                string update = AvailableUpdate == null ? "" : $"{{\"version\":\"{AvailableUpdate}\"}}";
                aProxy.ReportEvent("SoftwareStatus", $"{{\"status\":\"{(AvailableUpdate == null ? "on_latest" : "update_available")}\","
                    + $"\"current_software\":{{\"version\":\"{SoftwareVersion}\"}},\"update_info\":{{\"updates\":[{update}]}}}}");
                aProxy.ReportEvent("ExecutorStatus", iExecutorStatus);
                aProxy.ReportEvent("JobStatus", iJobStatus);
            }
        }
    }
}
