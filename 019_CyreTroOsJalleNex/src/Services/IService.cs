namespace CyreTro.Os.JalleNex.Services
{
    /// <summary>
    /// A REST client of the cloud, set up by a ServiceConfiguration.
    /// </summary>
    public interface IService
    {
    }
}
