/*
 * Predicate over a topology group that returns true when the group is accepted.
 */
using CyreTro.Os.App;

namespace StreamingService
{
    public delegate bool CapabilitySelectionPolicyDelegate(ITopologyGroup group);
}
