/*
 * A run of integers given by Start and Length. Maximum and Next are clamped to at least Start and
 * at most int.MaxValue, so a length-0 range has Maximum equal to Start but no Indices. Ranges can
 * be built directly, grouped from sorted indices, or merged from adjacent ranges. They can also be
 * shifted, lengthened, united and compared.
 */
namespace Core.Common.Support
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public struct Range : IComparable<Range>, IEquatable<Range>
    {
        public readonly uint Length;
        public readonly int Start;

        /// <summary>
        /// Nested ranges compare as equal. Otherwise the order follows Maximum, so [2 ... 5]
        /// compared with [4 ... 9] gives -1 because 5 is less than 9.
        /// </summary>
        public int CompareTo(Range other)
        {
            if (this.Contains(other) || other.Contains(this))
            {
                return 0;
            }

            // With neither containing the other, the range whose Maximum is larger sorts after.
            if (other.Maximum < this.Maximum)
            {
                return 1;
            }

            return -1;
        }

        public bool Equals(Range other)
            => this.Start == other.Start && this.Length == other.Length;

        /// <summary>
        /// A non-null object of another type throws InvalidOperationException instead of returning
        /// false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (!(obj is Range))
            {
                throw new InvalidOperationException("attempting to determine equality between Range & another type");
            }

            return this.Equals((Range)obj);
        }

        public override int GetHashCode() => base.GetHashCode();

        public override string ToString()
            => string.Format($"[{this.Minimum} ... {this.Maximum}]");

        /// <summary>
        /// Keeps Start and adds to Length, so Range(3, 2).Extend(4) gives Range(3, 6).
        /// </summary>
        public Range Extend(uint distance) =>
            new Range(this.Start, this.Length + distance);

        /// <summary>
        /// Groups ascending consecutive indices, so 3, 4, 5, 8 gives [3 ... 5] then [8 ... 8]. A
        /// repeated or smaller index starts a new range, so 3, 3 gives two separate Range(3, 1)
        /// values. The input is enumerated twice, once by Any and once by the loop.
        /// </summary>
        public static IEnumerable<Range> FromIndices(IEnumerable<int> indices)
        {
            if (indices?.Any() != true)
            {
                yield break;
            }

            Range? range = null;

            foreach (var index in indices)
            {
                // The index continues the run only when it equals Next, which is one past the
                // current Maximum.
                if (range?.Next == index)
                {
                    range = new Range(range?.Start ?? index, (uint?)range?.Length + 1 ?? 0);
                }
                else
                {
                    if (range.HasValue)
                    {
                        yield return range.Value;
                    }

                    range = new Range(index, 1);
                }
            }

            yield return range.Value;
        }

        /// <summary>
        /// Merges ranges that follow on exactly in input order, so (0,3), (3,2), (7,1) gives (0,5)
        /// then (7,1). Overlapping ranges, or ranges given out of order, are not merged.
        /// </summary>
        public static IEnumerable<Range> FromRanges(IEnumerable<Range> ranges)
        {
            if (ranges?.Any() != true)
            {
                yield break;
            }

            int? rangeStart = null;
            uint rangeLength = 0;

            foreach (var subrange in ranges)
            {
                if (rangeStart == null)
                {
                    rangeStart = subrange.Start;
                    rangeLength = subrange.Length;
                }
                else
                {
                    // Adjacent means this subrange starts exactly where the current run ends plus
                    // one.
                    if (subrange.Start == (rangeStart + (int)rangeLength))
                    {
                        rangeLength += subrange.Length;
                    }
                    else
                    {
                        yield return new Range((int)rangeStart, rangeLength);

                        rangeStart = subrange.Start;
                        rangeLength = subrange.Length;
                    }
                }
            }

            yield return new Range((int)rangeStart, rangeLength);
        }

        public Range Offset(int distance) =>
            new Range(this.Start + distance, this.Length);

        /// <summary>
        /// With the default arguments, and for default(Range), this is Range(0, 0): empty Indices
        /// but Maximum 0.
        /// </summary>
        public Range(int start = 0, uint length = 0)
        {
            this.Start = start;
            this.Length = length;
        }

        /// <summary>
        /// The result runs from the smaller Minimum to the larger Maximum, so [2 ... 5] with [4 ...
        /// 9] gives Range(2, 8), ending at 9.
        /// </summary>
        public Range UnionWith(Range other)
        {
            var min = Math.Min(this.Minimum, other.Minimum);
            var max = Math.Max(this.Maximum, other.Maximum);
            var length = (uint)(max - min + 1);

            return new Range(min, length);
        }

        /// <summary>
        /// Yields Start up to Next minus 1, so Range(3, 2) gives 3 and 4, and a length-0 range
        /// yields nothing.
        /// </summary>
        public IEnumerable<int> Indices
        {
            get
            {
                for (var i = this.Start; i < this.Next; ++i)
                {
                    yield return i;
                }
            }
        }

        // we clamp the results within the closed interval [Minimum, int.Max]
        // to prevent overflow (because of how we limit the length of a range)
        public int Maximum => (int)Math.Max(this.Minimum, Math.Min(int.MaxValue, this.Length + (this.Start - 1)));

        public int Minimum => this.Start;

        // we clamp the results within the closed interval [Minimum, int.Max]
        //  to prevent overflow (because of how we limit the length of a range)
        public int Next => (int)Math.Max(this.Minimum, Math.Min(int.MaxValue, this.Start + this.Length));

        /// <summary>
        /// Uses the clamped Maximum, so Range(5, 0) still contains 5.
        /// </summary>
        public bool Contains(int value) => value >= this.Minimum && value <= this.Maximum;

        /// <summary>
        /// True when the two ranges touch with no gap and no overlap, for example [2 ... 5] and [6
        /// ... 9].
        /// </summary>
        public bool CongruentWith(Range other) =>
            other.Minimum == this.Maximum + 1 || other.Maximum == this.Minimum - 1;

        public bool Contains(Range other) => other.Minimum >= this.Minimum && other.Maximum <= this.Maximum;
    }
}
