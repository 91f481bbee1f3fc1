/*
 * Marks a device as internal when its Id equals one fixed string; a null device gives false.
 */
namespace CyreTro.Os.Exakt
{
    public static class DeviceListExtensions
    {
        public static bool IsInternal(this DeviceList.Device device)
        {
            return device?.Id == "peldevio.co.uk/internal";
        }
    }
}
