/*
 * Holds one device's update summary: its identifier and a combined version and change description.
 */
namespace teldaBex.DeviceUpdates.Model
{
    public class ExaktUpdate
    {
        public string DeviceId { get; set; }
        public string Description { get; set; }
    }
}
