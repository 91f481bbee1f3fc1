/*
 * Navigation parameters that also carry a streaming service id.
 */
namespace Kazoo.Core.Models
{
    public interface IStreamingServiceNavigationParameters : INavigationParameters
    {
        string ServiceId { get; set; }
    }
}
