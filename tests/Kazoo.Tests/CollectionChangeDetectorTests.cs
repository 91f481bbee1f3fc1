/*
 * Checks CollectionChangeDetector's diff of two lists. Subtractions and insertions come as runs
 * with a start, a length and a target start. A single moved item is one reorder rather than a
 * shift of the others. With an IChangeComparer, an item matched by identity but with changed state
 * becomes a replacement. Describe flattens each modification into a tuple that can be compared
 * directly.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Common.Support;
using Xunit;

namespace Kazoo.Tests
{
    public class CollectionChangeDetectorTests
    {
        class Item
        {
            public Item(string id, int value = 0)
            {
                Id = id;
                Value = value;
            }

            public string Id { get; }
            public int Value { get; }
        }

        /// <summary>
        /// Items match by Id, and a different Value counts as changed state. So b with value 1 and
        /// b with value 2 are the same item in a new state.
        /// </summary>
        class ItemComparer : IChangeComparer<Item>
        {
            public bool Equals(Item x, Item y) => x.Id == y.Id;
            public int GetHashCode(Item obj) => obj.Id.GetHashCode();
            public bool StateChanged(Item x, Item y) => x.Value != y.Value;
            public int GetStateHashCode(Item obj) => obj.Value;
        }

        static List<string> Items(string letters) => letters.Select(c => c.ToString()).ToList();

        static IEnumerable<(string, int, uint, int?)> Describe(IEnumerable<CollectionChangeDetector<string>.Modification> modifications)
            => modifications.Select(m => (string.Concat(m.Modified), m.At.Start, m.At.Length, m.To?.Start));

        [Fact]
        public void InsertionsAndSubtractionsComeAsRunsAndTheShiftTheyCauseIsNoReorder()
        {
            // From abcde to axycdz, b at 1 and e at 4 are removed. At for an insertion counts
            // positions in what is left (a, c, d), so xy goes at 1 and z at 3. To gives their
            // places in the new list, which are 1 and 5.
            var diff = new CollectionChangeDetector<string>(Items("abcde"), Items("axycdz"));

            Assert.Equal(new[] { ("b", 1, 1u, (int?)null), ("e", 4, 1u, null) }, Describe(diff.Subtractions));
            Assert.Equal(new[] { ("xy", 1, 2u, (int?)1), ("z", 3, 1u, 5) }, Describe(diff.Insertions));
            Assert.Empty(diff.Reordering);
        }

        [Fact]
        public void MovingOneItemIsOneReorderNotAShiftOfTheOthers()
        {
            // From abcd to bcda, a moves from 0 to 3 as one reorder, while b, c and d keep their
            // relative order.
            var diff = new CollectionChangeDetector<string>(Items("abcd"), Items("bcda"));

            Assert.Equal(new[] { ("a", 0, 1u, (int?)3) }, Describe(diff.Reordering));
            Assert.Empty(diff.Insertions);
            Assert.Empty(diff.Subtractions);
        }

        [Fact]
        public void ChangedStateOfAMatchedItemIsAReplacement()
        {
            var a = new Item("a");
            var c = new Item("c");
            var diff = new CollectionChangeDetector<Item>(
                new[] { a, new Item("b", 1), c },
                new[] { a, new Item("b", 2), c },
                new ItemComparer());

            // The replacement is at 1 with length 1 and To at 1, and it holds the new b with Value
            // 2.
            var replacement = Assert.Single(diff.Replacements);
            Assert.Equal((2, 1, 1u, 1), (replacement.Modified.Single().Value, replacement.At.Start, replacement.At.Length, replacement.To.Value.Start));
            Assert.Empty(diff.Reordering);
        }
    }
}
