namespace CyreTro.Xen
{
    /// <summary>
    /// The addresses of one network interface, as text.
    /// </summary>
    public interface INetworkInfoModel
    {
        string IPAddress { get; }
        string MacAddress { get; }
        string SubnetMask { get; }
    }
}
