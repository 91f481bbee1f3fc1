/*
 * Holds one page of a paged result: the total item count, the page limit and offset, and that
 * page's items.
 */
using System.Collections.Generic;

namespace CyreTro.Qobuz
{
    public class DeserializableFragment<T>
    {
        public uint Total { get; set; }
        public uint Limit { get; set; }
        public uint Offset { get; set; }
        public List<T> Items { get; set; }
    }
}
