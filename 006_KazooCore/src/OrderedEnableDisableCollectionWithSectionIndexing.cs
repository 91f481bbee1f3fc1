/* OrderedEnableDisableCollectionWithSectionIndexing.cs

   This class maintains a sorted collection of (potentially disabled) items with the ability to maintain a simple sectioned index by providing unique indexes per-section into the ordered collection.

*/

using System;
using System.Collections.Generic;
using CyreTro.Os.App;
using System.Runtime.CompilerServices;
using meldaTo;
using System.Linq;

namespace Kazoo.Core
{
    internal class OrderedEnableDisableCollectionWithSectionIndexing<T> : IDisposable
    {
        private readonly WatchableOrdered<T> iAllItems;
        private readonly WatchableOrdered<T> iEnabledItems;

        private readonly IList<ItemLookup<T>> iLookup;

        private readonly ILog iLog;

        /// <summary>
        /// Both watchables are created on the same thread, and iLookup starts empty, so all three
        /// lists agree from the start.
        /// </summary>
        public OrderedEnableDisableCollectionWithSectionIndexing(IWatchableThread aThread, ILog aLog)
        {
            iAllItems = new WatchableOrdered<T>(aThread);
            iEnabledItems = new WatchableOrdered<T>(aThread);
            iLookup = new List<ItemLookup<T>>();
            iLog = aLog;
        }

        public IWatchableOrdered<T> AllItems
        {
            get { return iAllItems; }
        }

        public IWatchableOrdered<T> EnabledItems
        {
            get { return iEnabledItems; }
        }

        /// <summary>
        /// SingleOrDefault returns default(T) when no item matches, and throws if more than one
        /// item matches.
        /// </summary>
        public T Find(Func<T, bool> aPredicate)
        {
            return iAllItems.Values.SingleOrDefault(aPredicate);
        }

        /// <summary>
        /// Items are matched with Equals, so adding an item equal to one already held fails the
        /// assertion. Only the relative order of section numbers matters; gaps between them are
        /// allowed.
        /// </summary>
        public void Add(T aItem, bool aEnabled, uint aSectionIndex, bool aPrependToSection = false)
        {
            ItemLookup<T> lookupItem = Find(aItem);
            Do.Assert(lookupItem == null);

            int index = FindInsertIndex(aItem, aSectionIndex, aPrependToSection);

            iAllItems.Add(aItem, (uint) index);
            // iLookup is inserted at the same index as iAllItems so that positions stay aligned.
            // It must be inserted before FindInsertEnabledIndex runs, because that method finds
            // the item in iLookup.
            iLookup.Insert(index, new ItemLookup<T>() { Item = aItem, Enabled = aEnabled, SectionIndex = aSectionIndex });

            if (aEnabled)
            {
                uint enabledIndex = (uint) FindInsertEnabledIndex(aItem);
                iEnabledItems.Add(aItem, enabledIndex);
            }

            EnsureConsistent();
        }

        public void SetEnabled(T aItem, bool aEnabled)
        {
            ItemLookup<T> lookupItem = Find(aItem);
            Do.Assert(lookupItem != null);

            // Requesting the state the item already has changes nothing, so an enabled item is
            // never added to iEnabledItems twice.
            bool changed = lookupItem.Enabled != aEnabled;
            if (changed)
            {
                if (aEnabled)
                {
                    // The flag is still false here, but that does no harm: only entries before the
                    // item are counted, never the item itself.
                    uint enabledIndex = (uint) FindInsertEnabledIndex(aItem);
                    iEnabledItems.Add(aItem, enabledIndex);
                }
                else
                {
                    iEnabledItems.Remove(aItem);
                }

                lookupItem.Enabled = aEnabled;
            }

            EnsureConsistent();
        }

        public void Remove(T aItem)
        {
            ItemLookup<T> lookupItem = Find(aItem);
            Do.Assert(lookupItem != null);

            iAllItems.Remove(aItem);

            if (lookupItem.Enabled)
            {
                iEnabledItems.Remove(aItem);
            }

            // The entry is removed last, after its Enabled flag has decided whether iEnabledItems
            // needs updating.
            iLookup.Remove(lookupItem);

            EnsureConsistent();
        }

        /// <summary>
        /// Runs after every mutation. It asserts that iLookup is ordered by section, with ties kept
        /// in their list order. It also asserts that AllItems matches iLookup item for item, and
        /// that EnabledItems matches the enabled subset.
        /// </summary>
        private void EnsureConsistent()
        {
            // Ensure watchable already consistent
            var indexedLookup = iLookup.Select((itm, idx) => new {
                LookupItem = itm,
                Index = idx
            });

            var enabledLookup = iLookup.Where(itm => itm.Enabled).Select((itm, idx) => new {
                LookupItem = itm,
                Index = idx
            });

            Do.Assert(indexedLookup.SequenceEqual(indexedLookup.OrderBy(itm => itm.LookupItem.SectionIndex).ThenBy(itm => itm.Index)));

            Do.Assert(indexedLookup.Select(i => i.LookupItem.Item).SequenceEqual(iAllItems.Values));

            Do.Assert(enabledLookup.Select(i => i.LookupItem.Item).SequenceEqual(iEnabledItems.Values));
        }

        private int FindInsertIndex(T aItem, uint aSectionIndex, bool aPrependToSection)
        {
            int index = 0;

            // Find insert index
            ItemLookup<T> lastPrecedingItem = iLookup.LastOrDefault(t => t.SectionIndex < aSectionIndex);
            if (lastPrecedingItem != null)
            {
                index = iLookup.IndexOf(lastPrecedingItem) + 1;
            }

            // Example: sections [0,0,1,2], inserting into section 1. The last earlier-section
            // entry is at 1, giving 2. Prepending returns 2; appending adds the one existing
            // section-1 entry and returns 3. A new section 3 gives 4.
            return aPrependToSection ? index : index + iLookup.Count(t => t.SectionIndex == aSectionIndex);
        }

        private int FindInsertEnabledIndex(T aItem)
        {
            ItemLookup<T> lookupItem = Find(aItem);
            Do.Assert(lookupItem != null);

            var lookupIndex = iLookup.IndexOf(lookupItem);
            // Counts the enabled entries that come before the item in iLookup. Example: flags [on,
            // off, on, item] give 2. The IndexOf inside the count makes this quadratic in the
            // number of items.
            int index = iLookup.Count(t => t.Enabled && iLookup.IndexOf(t) < lookupIndex);

            return index;
        }

        private ItemLookup<T> Find(T aItem)
        {
            return iLookup.SingleOrDefault(t => t.Item.Equals(aItem));
        }

        private void Log(string aMessage)
        {
            if (iLog != null)
            {
                iLog.Write(aMessage);
            }
        }

        public void Dispose()
        {
            // The lookup is cleared first, then each watchable is emptied before it is disposed.
            iLookup.Clear();
            iEnabledItems.Clear();
            iEnabledItems.Dispose();
            iAllItems.Clear();
            iAllItems.Dispose();
        }

        private class ItemLookup<TItem>
        {
            public uint SectionIndex { get; set; }

            public bool Enabled { get; set; }

            public TItem Item { get; set; }
        }
    }
}
