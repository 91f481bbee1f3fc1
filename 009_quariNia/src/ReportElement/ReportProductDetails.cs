/*
 * Product identity plus build quality and uptime, both stored as strings so they serialise as
 * readable text.
 */
using System;

using CyreTro.Xen;

namespace quariNia.ReportElement
{
    public class ReportProductDetails
    {
        internal ReportProductDetails() { }

        public ReportProductDetails(string aProductId, string aProductUdn, string aProductName, string aProductVersion, EReleaseQuality aProductQuality, TimeSpan aUptime)
        {
            ProductId = aProductId;
            ProductUdn = aProductUdn;
            ProductName = aProductName;
            Version = aProductVersion;
            // An enum's ToString gives the member name, not its number.
            BuildQuality = aProductQuality.ToString();
            // TimeSpan text uses the hh:mm:ss form, with days and fractions added when present.
            Uptime = aUptime.ToString();
        }

        public string ProductId { get; set; }
        public string ProductUdn { get; set; }
        public string ProductName { get; set; }
        public string Version { get; set; }
        public string BuildQuality { get; set; }
        public string Uptime { get; set; }
    }
}
