/*
 * One entry in an album's Artists list: an artist id and name with the roles credited.
 */
using System.Collections.Generic;
namespace CyreTro.Qobuz
{
    public interface IArtistsListElement
    {
        long Id { get; set; }
        string Name { get; set; }
        List<string> Roles { get; set; }
    }
}
