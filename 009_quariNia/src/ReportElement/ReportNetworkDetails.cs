/*
 * Records the available network interfaces and the current interface's addresses for a report. A
 * failure while reading keeps whatever was filled in before it, and it never escapes the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

using meldaTo;
using CyreTro.Xen;

namespace quariNia.ReportElement
{
    public class ReportNetworkDetails
    {
        public ReportNetworkDetails(INetworkInfo aNetworkInfo, ILog aLog)
        {
            try
            {
                // A null aNetworkInfo throws here; the catch logs it and leaves every property
                // null.
                AvailableNetworks = aNetworkInfo.GetAllNetworkInterfaces().ToArray();

                // If Current is null or throws, AvailableNetworks still holds the list read above.
                var current = aNetworkInfo.Current;
                if (current != null)
                {
                    IPAddress = current.IPAddress;
                    MacAddress = current.MacAddress;
                    SubnetMask = current.SubnetMask;
                }
            }
            catch (Exception e)
            {
                // These two exceptions mean the platform cannot supply network data, so they are
                // dropped without logging; anything else is logged.
                if (!(e is System.NotSupportedException) && !(e is System.NotImplementedException))
                {
                    aLog.Write("Get Network Details, Exception: " + e);
                }
            }
        }

        public string MacAddress { get; set; }
        public string IPAddress { get; set; }
        public string SubnetMask { get; set; }
        public IList<INetworkInfoModel> AvailableNetworks { get; set; }
    }
}
