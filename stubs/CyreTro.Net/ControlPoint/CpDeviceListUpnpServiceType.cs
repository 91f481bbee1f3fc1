// Stand-in for the maker's UPnP control point library (CyreTro.Net.ControlPoint): own code written
// from its callers, the injectors in 020. See the README's "Stand-ins".
using System;
using System.Collections.Generic;

namespace CyreTro.Net.ControlPoint
{
    /// <summary>
    /// The devices on the network that offer one service type at a given version or above, e.g.
    /// domain "av.cyretro.org", type "Product", version 1. Added and removed run on a library
    /// thread as devices come and go; Refresh searches again. This stand-in searches no network:
    /// the devices on it are the StandInPlayers announced, each listed while announced.
    /// </summary>
    public class CpDeviceListUpnpServiceType : IDisposable
    {
        static readonly List<CpDeviceListUpnpServiceType> iLists = new List<CpDeviceListUpnpServiceType>();
        static readonly List<ICpDevice> iAnnounced = new List<ICpDevice>();

        readonly string iService;
        readonly uint iVersion;
        readonly Action<ICpDevice> iAdded;
        readonly Action<ICpDevice> iRemoved;
        readonly List<ICpDevice> iListed = new List<ICpDevice>();

        public CpDeviceListUpnpServiceType(string aDomain, string aType, uint aVersion, Action<ICpDevice> aAdded, Action<ICpDevice> aRemoved)
        {
            iService = "Upnp.Service." + aDomain.Replace('.', '-') + "." + aType;
            iVersion = aVersion;
            iAdded = aAdded;
            iRemoved = aRemoved;
            lock (iLists)
            {
                iLists.Add(this);
                iAnnounced.ForEach(Offer);
            }
        }

        internal static void Announce(ICpDevice aDevice)
        {
            lock (iLists)
            {
                if (!iAnnounced.Contains(aDevice))
                {
                    iAnnounced.Add(aDevice);
                    iLists.ForEach(l => l.Offer(aDevice));
                }
            }
        }

        internal static void Withdraw(ICpDevice aDevice)
        {
            lock (iLists)
            {
                if (iAnnounced.Remove(aDevice))
                {
                    iLists.ForEach(l =>
                    {
                        if (l.iListed.Remove(aDevice))
                        {
                            l.iRemoved(aDevice);
                        }
                    });
                }
            }
        }

        void Offer(ICpDevice aDevice)
        {
            if (aDevice.GetAttribute(iService, out string version) && uint.Parse(version) >= iVersion)
            {
                iListed.Add(aDevice);
                iAdded(aDevice);
            }
        }

        public void Refresh()
        {
        }

        public void Dispose()
        {
            lock (iLists)
            {
                iLists.Remove(this);
                iListed.Clear();
            }
        }
    }
}
