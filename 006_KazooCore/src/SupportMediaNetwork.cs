/*
 * Wraps the UPnP control-point library, tracks the machine's network adapters and publishes them
 * as a watchable list of subnets plus a watchable current adapter. The library's subnet-change
 * callback only schedules BuildSubnetList onto the watchable thread, where the list is rebuilt,
 * the preferred or a fallback subnet is selected, and the result is published. Selecting a subnet
 * calls SetAdapter, which saves the choice in the app settings, switches the library's current
 * subnet when it differs, and publishes the local address. Adapters are held with a named
 * reference for as long as they appear in the published list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CyreTro.Net.Core;
using CyreTro.Os.App;
using CyreTro.Os.Support;
using CyreTro.Xen;
using meldaTo;

namespace Kazoo.Core
{
	internal class SupportMediaNetwork : ISupportMediaNetwork
	{
		/// <summary>
		/// Tag passed to AddRef and RemoveRef so that this class's references to adapters can be
		/// told apart.
		/// </summary>
		const string kCookie = "Subnet";
		/// <summary>
		/// Subnets equal to this value are placed after all the others in the published list.
		/// </summary>
		const uint kPrivateSubnet = 65193; // 169.254.0.0

		readonly Library iLibrary;
		readonly Watchable<IAdapter> iAdapter;
		readonly Watchable<IEnumerable<ISubnet>> iSubnets;
		readonly IWatchableThread iThread;
		readonly meldaTo.ILog iLog;
		readonly IAppSettings iSettings;
		/// <summary>
		/// Adapters currently referenced with kCookie; these are replaced on each rebuild, and the
		/// previous set is released only after the new list is published.
		/// </summary>
		List<NetworkAdapter> iAdapters;
		/// <summary>
		/// The saved choice, mirrored to iSettings.Subnet, compared with iSubnetCurrent, which is
		/// the subnet actually handed to the library; zero means none.
		/// </summary>
		uint iSubnetPreferred;
		uint iSubnetCurrent;

		public SupportMediaNetwork(IWatchableThread aThread, IAppSettings aSettings, meldaTo.ILog aLog, ISystemInfo aSystemInfo, Version aVersion)
		{
			// Both watchables start empty, with a default adapter and no subnets, until the first
			// scheduled rebuild runs.
			iAdapter = new Watchable<IAdapter>(aThread, "adapter", new HandlerAdapter());
			iSubnets = new Watchable<IEnumerable<ISubnet>>(aThread, "subnet", new List<ISubnet>());
			iThread = aThread;
			iLog = aLog;
			iSettings = aSettings;
			iAdapters = new List<NetworkAdapter>();
			InitParams initParams = new InitParams();
			initParams.IncludeLoopbackNetworkAdapter = false;
			initParams.HostUdpIsLowQuality = true;
			initParams.NumSubscriberThreads = 10;
			initParams.NumActionInvokerThreads = 9;
			initParams.NumEventSessionThreads = 9;
			initParams.TcpConnectTimeoutMs = 5000;
			initParams.SubnetListChangedListener = new ChangedListener(SubnetListChanged);
			initParams.SubscriptionDurationSecs = 80;
			initParams.HttpUserAgent = string.Format("Peldevio Kazoo/{0} ({1})", aVersion, aSystemInfo.VersionString);
			// One listener receives both ordinary library output and fatal errors, and writes both
			// to the network log.
			MessageListener msgListener = new MessageListener(aLog.Write);
			initParams.LogOutput = msgListener;
			initParams.FatalErrorHandler = msgListener;
			Library.SetDebugLevel((Library.DebugLevel)984);
			Library.SetDebugSeverity((Library.DebugSeverity)4);
			iLibrary = Library.Create(initParams);
			// A stored subnet of zero means nothing has been chosen yet, so a default is written
			// to the settings.
			iSubnetPreferred = iSettings.Subnet;
			if (iSubnetPreferred == 0)
			{
				SetDefaultSubnet();
			}
			iSubnetCurrent = iSubnetPreferred;
			iLibrary.StartCp(iSubnetPreferred);
			// Queues the first BuildSubnetList on the thread, because the listener above is only
			// called when the library reports a change.
			SubnetListChanged();
		}

		public void Dispose()
		{
            // The library is disposed before the watchables it feeds.
            iLibrary.Dispose();
			iSubnets.Dispose();
			iAdapter.Dispose();
		}

		public void SetHttpPort(uint aValue)
		{
			throw new NotImplementedException();
		}

		public void SetHttpUserAgent(string aValue)
		{
			throw new NotImplementedException();
		}

		public IWatchable<IAdapter> Adapter
		{
			get
			{
				return iAdapter;
			}
		}

		public IWatchable<IEnumerable<ISubnet>> Subnets
		{
			get
			{
				return iSubnets;
			}
		}

		public ISupportHttpServer HttpServer
		{
			get
			{
				return null;
			}
		}

		public ISupportUpnpServer UpnpServer
		{
			get
			{
				return null;
			}
		}

		public IWatchable<uint> HttpPort
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public void Suspend()
		{
			iLibrary.NotifySuspended();
		}

		public void Resume()
		{
			iLibrary.NotifyResumed();
		}

		/// <summary>
		/// Deferring onto iThread keeps every rebuild and every watchable update on that single
		/// thread, whichever thread raises the notification.
		/// </summary>
		void SubnetListChanged()
		{
			iThread.Schedule(BuildSubnetList);
		}

		/// <summary>
		/// Rebuilds the published subnet list from a fresh library snapshot, referencing each kept
		/// adapter and marking the preferred one selected. If neither the current nor the preferred
		/// subnet is present, it selects an en0 entry or the first entry and then schedules another
		/// rebuild; with no entries at all, the adapter is cleared.
		/// </summary>
		void BuildSubnetList()
		{
			bool selected = false;
			bool rescheduled = false;
			List<NetworkAdapter> oldAdapters = new List<NetworkAdapter>(iAdapters);
			iAdapters = new List<NetworkAdapter>();
			List<Subnet> regular = new List<Subnet>();
			List<Subnet> privateSubnets = new List<Subnet>();
			StringBuilder sb = new StringBuilder(1024);
			sb.AppendLine("> Subnet List Update...");
			using (SubnetList subnetList = new SubnetList())
			{
				uint size = subnetList.Size();
				for (uint i = 0; i < size; i++)
				{
					NetworkAdapter adapter = subnetList.SubnetAt(i);
					var name = adapter.Name();
					var addressStr = FormatSubnetAsIPAddress(adapter.Subnet());

                    // filter
					if (name.ToLowerInvariant().Contains("pdp_ip"))
					{
						sb.AppendLine("~ Subnet: " + name + " " + addressStr + " :: Filtered Out");
						continue;
					}

                    sb.AppendLine("~ Subnet: " + name + " " + addressStr);
					adapter.AddRef(kCookie);
					iAdapters.Add (adapter);
					// Matching the current subnet only counts as selected; only a match with the
					// preferred subnet calls Select on the entry.
					bool sel = (adapter.Subnet() == iSubnetCurrent);
					bool pref = (adapter.Subnet() == iSubnetPreferred);
					Subnet subnet = CreateSubnet(adapter, pref);
					if (adapter.Subnet() == kPrivateSubnet)
					{
						privateSubnets.Add(subnet);
					}
					else
					{
						regular.Add(subnet);
					}
					if (sel)
					{
						selected = true;
					}
					if (pref)
					{
						subnet.Select();
						selected = true;
					}
				}
			}

			iLog.Write(sb.ToString());

			// add both lists together with regulars first then private-subnet ones afterwards
			var result = regular.Concat(privateSubnets).ToList();

			sb = new StringBuilder(1024);
			sb.AppendLine("> Final subnet list contains...");
            for (int i = 0; i < result.Count(); i++)
            {
                Subnet s = result.ElementAt(i);
                sb.AppendLine(string.Format("name={0} connected={1} selected={2}",
                                            s.Name, s.Connected, s.Selected));
            }
            iLog.Write(sb.ToString());

			if (!selected)
			{
				// Selecting the fallback goes through its SetAdapter callback, which changes the
				// preferred subnet, so the list is rebuilt again to show that change.
				if (result.Any())
				{

					// select the first en0 adapter if possible
					var en0adapter = result.FirstOrDefault(s => s.Name.ToLowerInvariant().Contains("en0"));
					if (en0adapter != null)
					{
						en0adapter.Select();
					}
					else
					{
						result.First().Select();
					}

					// this next line fixes a problem where lo0 loopback address would be prefered and the 
					// proper LAN address would go unselected.
					rescheduled = true;
				}
				else
				{
					SetAdapter(null);
				}
			}
			// When the saved subnet was not switched to, an extra disconnected "Not Present" entry
			// with a no-op callback is appended so the saved choice stays visible.
			if (iSubnetCurrent != iSubnetPreferred && iSubnetPreferred != 0)
			{
				Subnet notPresent = new Subnet(delegate(NetworkAdapter adapter) { },
											   null,
											   CreateSubnetName("Not Present", iSubnetPreferred),
											   true,
											   false);
				result.Add(notPresent);
			}
			iSubnets.Update(result);
			// Old references are dropped only after the new list is published; adapters still
			// present were already re-referenced above.
			foreach (NetworkAdapter adapter in oldAdapters)
			{
				adapter.RemoveRef(kCookie);
			}
			if (rescheduled)
			{
				SubnetListChanged();
			}
		}

		Subnet CreateSubnet(NetworkAdapter aAdapter, bool aSelected)
		{
			// SetAdapter is the entry's callback, so choosing this entry switches to its adapter.
			return new Subnet(SetAdapter, aAdapter, CreateSubnetName(aAdapter.Name(), aAdapter.Subnet()), aSelected, true);
		}

		string CreateSubnetName(string aName, uint aSubnet)
		{
			string subnet = FormatSubnetAsIPAddress(aSubnet);
			if (String.IsNullOrWhiteSpace(aName))
			{
				return subnet;
			}
			return string.Format("{0} ({1})", subnet, aName);
		}

		/// <summary>
		/// Persists the adapter's subnet as preferred and switches the library only when that
		/// subnet differs from the current one. If the switch is not needed but the preference
		/// changed, the list is still rebuilt so the Selected flags are refreshed. A null adapter
		/// resets the current subnet to zero and publishes an empty adapter.
		/// </summary>
		void SetAdapter(NetworkAdapter aAdapter)
		{
			uint original = iSubnetPreferred;
			if (aAdapter != null)
			{
				iSubnetPreferred = aAdapter.Subnet();
				iSettings.Subnet = iSubnetPreferred;
				if (iSubnetCurrent != aAdapter.Subnet())
				{
					uint subnet = aAdapter.Subnet();
					string ipaddr = string.Format("{0}.{1}.{2}.{3}", subnet & 0xff, (subnet >> 8) & 0xff, (subnet >> 16) & 0xff, subnet >> 24);
					iLog.Write(string.Format("Set adapter to {0}({1}) - {2}\n", ipaddr, aAdapter.Name(), aAdapter.FullName()));
					iSubnetCurrent = aAdapter.Subnet();
					iLibrary.SetCurrentSubnet(aAdapter);
					SubnetListChanged();
				}
				else if (original != iSubnetPreferred)
				{
					SubnetListChanged();
				}
				// The published HandlerAdapter carries the adapter's own address, not its subnet.
				uint address = aAdapter.Address();
				string addressStr = string.Format("{0}.{1}.{2}.{3}", address & 0xff, (address >> 8) & 0xff, (address >> 16) & 0xff, address >> 24);
				iLog.Write("My IP address is: {0}", addressStr);
				iAdapter.Update(new HandlerAdapter(address));
			}
			else
			{
				iSubnetCurrent = 0;
				iLog.Write("My IP address is: {0}", "Not Connected.");
				iAdapter.Update(new HandlerAdapter());
			}
		}

		/// <summary>
		/// Writes only to the settings, preferring the first adapter whose name contains en0 in any
		/// case, otherwise the first in the list; with no adapters, the settings are left
		/// unchanged.
		/// </summary>
		void SetDefaultSubnet()
		{
			using (SubnetList subnetList = new SubnetList())
			{
				if (subnetList.Size() != 0)
				{
					var adapters = new List<NetworkAdapter>();
					for (uint i = 0; i < subnetList.Size(); i++)
					{
						adapters.Add(subnetList.SubnetAt(i));
					}

					var adapter = adapters.FirstOrDefault(s => s.Name().ToLowerInvariant().Contains("en0"));
					if (adapter != null)
					{
						iSettings.Subnet = adapter.Subnet();
					}
					else
					{
						iSettings.Subnet = subnetList.SubnetAt(0).Subnet();
					}
				}
			}
		}


		/// <summary>
		/// The lowest byte is printed first, so 0x0001A8C0 gives 192.168.1.0.
		/// </summary>
		string FormatSubnetAsIPAddress(uint subnet)
		{
			return string.Format("{0}.{1}.{2}.{3}", subnet & 0xff, (subnet >> 8) & 0xff, (subnet >> 16) & 0xff, subnet >> 24);
		}
	}
}
