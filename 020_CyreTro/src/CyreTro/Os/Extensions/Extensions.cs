/*
 * Flags a topology group when any of its attributes contains ZoneSender or ZoneReceiver as a
 * substring.
 */
using System.Linq;
using CyreTro.Os.App;

namespace CyreTro.Os.Extensions
{
    public static class Extensions
    {
        public static bool IsKustomSlaveDevice(this ITopology2Group item)
        {
            return item.Attributes.Any(x => x.Contains("ZoneSender")) || item.Attributes.Any(x => x.Contains("ZoneReceiver"));
        }
    }
}
