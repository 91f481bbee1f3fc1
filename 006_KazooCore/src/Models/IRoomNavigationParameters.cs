/*
 * Navigation parameters that also carry a room name.
 */
namespace Kazoo.Core.Models
{
    public interface IRoomNavigationParameters : INavigationParameters
    {
        string RoomName { get; set; }
    }
}
