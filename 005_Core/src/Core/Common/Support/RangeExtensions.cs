namespace Core.Common.Support
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class RangeExtensions
    {
        /// <summary>
        /// The elements at the range's positions, in order; positions past the end are left out.
        /// </summary>
        public static IEnumerable<T> ElementsInRange<T>(this IEnumerable<T> source, Range range)
            => source.Skip(range.Start).Take((int)Math.Min(int.MaxValue, range.Length));
    }
}
