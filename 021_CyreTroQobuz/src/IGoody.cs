/*
 * Read-only description of an extra item attached to an album, with a file format id and two URL
 * strings.
 */
using System;
namespace CyreTro.Qobuz
{
    public interface IGoody
    {
        long Id { get; }
        long FileFormatId { get; }
        string Name { get; }
        String Description { get; }
        string Url { get; }
        string OriginalUrl { get; }
}
}
