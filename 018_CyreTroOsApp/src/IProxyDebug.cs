using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A player's Debug service: it uploads its log where the JSON request tells it (uri, id).
    /// </summary>
    public interface IProxyDebug : IProxy
    {
        Task SendLog(string aRequest);
    }
}
