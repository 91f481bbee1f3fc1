/*
 * Splits a sequence into runs of neighbouring items whose keys are equal and flattens them into
 * one list of heads and children. The source is copied to a list on each GroupBy call, so it is
 * enumerated again each time. Every Index is a position in that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kazoo.Core.Playlists
{
    /// <summary>
    /// Groups runs of consecutive playlist entries that share a key. A run of one entry gives a
    /// head with no children; a longer run gives a head (its first entry) followed by every entry
    /// of the run as a child.
    /// </summary>
    public class PlaylistGrouping<T>
    {
        readonly IEnumerable<T> iItems;

        public PlaylistGrouping(IEnumerable<T> aItems)
        {
            iItems = aItems;
        }

        public IEnumerable<IGroupedPlaylistItem<T>> GroupBy(Func<T, string> aKey)
        {
            var result = new List<IGroupedPlaylistItem<T>>();
            var items = iItems.ToList();
            int start = 0;
            while (start < items.Count)
            {
                // Keys are compared with string ==, which is ordinal and case-sensitive, and two
                // null keys count as equal.
                string key = aKey(items[start]);
                int end = start + 1;
                // Only neighbours join a run: keys A, A, B, A give the runs [A, A], [B] and [A].
                while (end < items.Count && aKey(items[end]) == key)
                {
                    end++;
                }
                // For keys A, A, B the result is Parent 0, Child 0, Child 1, Parent 2: the run's
                // first item appears twice, as head and as first child, with the same index.
                var head = new Parent(items[start], start);
                result.Add(head);
                // A run of one item gives only the head, with an empty child list.
                if (end - start > 1)
                {
                    for (int i = start; i < end; i++)
                    {
                        var child = new Child(items[i], i, head);
                        head.ChildList.Add(child);
                        result.Add(child);
                    }
                }
                // Jumping to end puts each item in exactly one run and ends the loop after the
                // last one.
                start = end;
            }
            return result;
        }

        class Parent : IGroupedPlaylistParentItem<T>
        {
            public Parent(T aItem, int aIndex)
            {
                Item = aItem;
                Index = aIndex;
            }

            public T Item { get; private set; }
            public int Index { get; private set; }
            /// <summary>
            /// Public and mutable so GroupBy can fill it; Children returns this same list.
            /// </summary>
            public readonly List<IGroupedPlaylistChildItem<T>> ChildList = new List<IGroupedPlaylistChildItem<T>>();
            public IEnumerable<IGroupedPlaylistChildItem<T>> Children { get { return ChildList; } }
        }

        class Child : IGroupedPlaylistChildItem<T>
        {
            public Child(T aItem, int aIndex, IGroupedPlaylistParentItem<T> aParent)
            {
                Item = aItem;
                Index = aIndex;
                Parent = aParent;
            }

            public T Item { get; private set; }
            public int Index { get; private set; }
            public IGroupedPlaylistParentItem<T> Parent { get; private set; }
        }
    }
}
