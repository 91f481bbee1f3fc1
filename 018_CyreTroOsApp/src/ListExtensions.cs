using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// List helpers taking the uint positions that ordered items carry.
    /// </summary>
    public static class ListExtensions
    {
        public static void Insert<T>(this IList<T> aList, uint aIndex, T aItem)
        {
            aList.Insert((int)aIndex, aItem);
        }
    }
}
