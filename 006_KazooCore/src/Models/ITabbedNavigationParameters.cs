/*
 * Navigation parameters for a tab: its tag id and a selected flag.
 */
namespace Kazoo.Core.Models
{
    public interface ITabbedNavigationParameters : INavigationParameters
    {
        uint TagId { get; set; }
        bool Selected { get; set; }
    }
}
