/*
 * Builds each fourth-layer group from a third-layer group and reports it to aMade only after each
 * OAuth or Credentials proxy its device offers has arrived. Cancelling disposes the group.
 */
using System;
using System.Linq;
using System.Threading;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// The fourth topology layer: the groups as ITopology4Group. A group is listed once the proxies
    /// onto its device's OAuth and Credentials services, where it has them, have come.
    /// </summary>
    public class Topology4 : TopologyLayer<ITopology3Group, ITopology4Group>
    {
        public Topology4(Topology3 aTopology3, meldaTo.ILog aLog)
            : base(aTopology3.Network, () => aTopology3.Groups, aLog)
        {
        }

        public IWatchableUnordered<ITopology4Group> Groups
        {
            get { return Items; }
        }

        protected override void Create(ITopology3Group aItem, Action<ITopology4Group> aMade, CancellationToken aCancel)
        {
            var group = new Topology4Group(Network, aItem);
            aCancel.Register(group.Dispose);
            IDevice device = aItem.Group.Device;
            // Starts at 1 so the group can't be reported while requests are still being issued.
            // With both services present, waiting goes 1 to 3, then two arrivals and the final
            // call bring it to 0.
            int waiting = 1;
            Action arrived = () =>
            {
                if (--waiting == 0)
                {
                    aMade(group);
                }
            };
            if (Network.Create<IProxyOAuth>().Values.Contains(device))
            {
                waiting++;
                device.Create<IProxyOAuth>(p => { group.OAuthService = p; arrived(); }, aCancel);
            }
            if (Network.Create<IProxyCredentials>().Values.Contains(device))
            {
                waiting++;
                device.Create<IProxyCredentials>(p => { group.CredentialsService = p; arrived(); }, aCancel);
            }
            // Drops the initial count. With neither service present, this call alone reaches zero
            // and reports the group at once.
            arrived();
        }
    }
}
