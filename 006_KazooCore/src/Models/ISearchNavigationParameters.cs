/*
 * Search navigation parameters carry the search text and a tile id, and the tabbed variant adds a
 * simple-view hint.
 */
using Newtonsoft.Json;

namespace Kazoo.Core.Models
{
    public interface ISearchNavigationParameters : INavigationParameters
    {
        string Search { get; set; }
        string TileId { get; set; }
    }

    public interface ISearchTabbedNavigationParameters : ISearchNavigationParameters
    {
        bool PresentationHintSimpleView { get; set; }
    }
}
