/*
 * Compares an initial and a final sequence of reference-type items and reports the differences as
 * Modification records: insertions, subtractions, reorders and replacements. The constructor
 * copies both inputs into lists, and item-to-position dictionaries are built lazily under the
 * optional comparer. Insertions and subtractions come from set differences whose sorted positions
 * are grouped into ranges. Reordering turns shared items into single-item moves and merges moves
 * with equal displacement. It then uses Insertions and Subtractions to drop moves that those
 * shifts alone explain. Replacements are found only when the comparer is an IChangeComparer, and
 * each result property caches its sequence on first access.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Reactive.Linq;

namespace Core.Common.Support
{    
    public class CollectionChangeDetector<T>
    where T : class
    {
        public enum ModificationType { Insertion, Reorder, Replacement, Subtraction }
        /// <summary>
        /// The tuple holds Item1 as a list copy of the affected items, Item2 as the range in the
        /// initial collection, Item3 as the optional range in the final collection (null for
        /// subtractions), and Item4 as the kind of change.
        /// </summary>
        public class Modification : Tuple<IEnumerable<T>/*modified*/, Range /*at*/, Range? /*to*/, ModificationType> {

            public ModificationType Action => Item4;
            public bool IsInsertion => Item4 == ModificationType.Insertion;
            public bool IsReorder => Item4 == ModificationType.Reorder;
            public bool IsReplacement => Item4 == ModificationType.Replacement;
            public bool IsSubtraction => Item4 == ModificationType.Subtraction;
            public Range At => Item2;
            public int Distance => Math.Abs(Vector);
            public IEnumerable<T> Modified => Item1;
            public Range? To => Item3;
            /// <summary>
            /// Signed shift from the initial start to the final start. For example, At starting at
            /// 2 and To starting at 5 gives 3, so Distance is also 3. The subtraction lifts to null
            /// when To is null, which makes the value 0.
            /// </summary>
            public int Vector => To?.Start - At.Start ?? 0;
            public Modification(ModificationType action, IEnumerable<T> items, Range initial, Range? final)
            : base(new List<T>(items), initial, final, action)
            {
                // A move or replacement must cover the same number of items on both sides, so
                // unequal lengths are rejected here.
                if(final != null && initial.Length != final?.Length) {
                    throw new ArgumentException("initial and final ranges are of different sizes");
                }
            }
            public Modification(ModificationType action, T item, Range initial, Range final)
            : this(action, new List<T>{ item }, initial, final) { }
        }

        public IEnumerable<T> FinalCollection { get; }  
        public IEnumerable<T> InitialCollection { get; }
        private IEqualityComparer<T> EqualityComparitor { get; }
        private Lazy<Dictionary<T, int>> FinalCollectionIndex { get; }
        private Lazy<Dictionary<T, int>> InitialCollectionIndex { get; }

        /// <summary>
        /// Maps each item to its position. ToDictionary throws on a duplicate key under the
        /// comparer, so collections holding equal items fail on first use of an index. A null
        /// comparer falls back to the default equality.
        /// </summary>
        private static Dictionary<T, int> CreateIndex(IEnumerable<T> values, IEqualityComparer<T> comparitor = null)
        {
            return values
                .Select((v, vIndex) => new KeyValuePair<T, int>(v, vIndex))
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value, comparitor);
        }

        public IEnumerable<Modification> Insertions
        {
            get
            {
                // The cached value is the deferred sequence from DetermineInsertions, so the
                // iterator body runs again on every enumeration.
                if(CachedInsertions == null)
                {
                    CachedInsertions = DetermineInsertions();
                }                
                return CachedInsertions;
            }
        }
        public bool ItemsInserted
        {
            get
            {
                // Items present in the final collection but absent from the initial one, compared
                // with the same comparer used everywhere else.
                var set = new HashSet<T>(FinalCollection, EqualityComparitor);
                set.ExceptWith(InitialCollection);
                return set.Any();
            }
        }
        public bool ItemsInsertedOrSubtracted
        {
            get
            {
                var set = new HashSet<T>(InitialCollection, EqualityComparitor);
                // The symmetric difference is non-empty if anything was added or removed. Items
                // that only moved or changed state do not count.
                set.SymmetricExceptWith(FinalCollection);
                return set.Any();
            }
        }

        IEnumerable<Modification> CachedInsertions { get; set; } = null;

        IEnumerable<Modification> DetermineInsertions()
        {
            var insertionSet = new HashSet<T>(FinalCollection, EqualityComparitor);
            insertionSet.ExceptWith(InitialCollection);
            if(insertionSet.Count == 0) yield break;
            var finalIndex = FinalCollectionIndex.Value;
            // Final positions of the inserted items, sorted ascending so they can be grouped into
            // ranges.
            var finalIndices = from i in insertionSet select finalIndex[i] into index orderby index select index;
            var action = ModificationType.Insertion;
            var insertionOffset = 0;
            int rangeLength = 0;
            foreach(var finalRange in Range.FromIndices(finalIndices)) {
                // Clamps the range length into int before it is added to the running offset.
                rangeLength = Math.Max(int.MinValue, (int)Math.Min(int.MaxValue, finalRange.Length));
                // Each insertion range is shifted back by the total length of the insertion ranges
                // yielded before it. For example, after ranges of lengths 2 and 3, the third range
                // is offset by -5.
                var initialRange = finalRange.Offset(-1 * insertionOffset);
                var elements = FinalCollection.ElementsInRange(finalRange);
                yield return new Modification(action, elements, initialRange, finalRange);
                insertionOffset += rangeLength;
            }
        }

        public CollectionChangeDetector(IEnumerable<T> initial, IEnumerable<T> final, IEqualityComparer<T> comparer = null)
        {
            // Null inputs become empty lists. Copying isolates the detector from later changes to
            // the caller's sequences.
            InitialCollection = initial == null ? new List<T>() : new List<T>(initial);
            FinalCollection = final == null ? new List<T>() : new List<T>(final);
            EqualityComparitor = comparer;

            // Indexes are lazy, so queries that never need positions, such as ItemsInserted, do
            // not build them.
            FinalCollectionIndex = new Lazy<Dictionary<T, int>>(() => CreateIndex(FinalCollection, EqualityComparitor));
            InitialCollectionIndex = new Lazy<Dictionary<T, int>>(() => CreateIndex(InitialCollection, EqualityComparitor));
        }

        public IEnumerable<Modification> Reordering
        {
            get
            {
                if(CachedReordering == null)
                {
                    CachedReordering = DetermineReordering();
                }
                return CachedReordering;
            }
        }

        IEnumerable<Modification> CachedReordering { get; set; } = null;

        static IEnumerable<Modification> CoallesceMovements(IEnumerable<Modification> movements)
        {
            // Moves are grouped by their Vector, and the groups are processed from the largest
            // positive shift down.
            foreach(var vectorMovements in from m in movements group m by m.Vector into g orderby g.Key descending select g)
            {
                var fromRanges = Range.FromRanges(
                    from m in vectorMovements
                    select m.At)
                    .OrderBy(r => r.Start);
                var toRanges = Range.FromRanges(
                    from m in vectorMovements
                    select m.To.Value)
                    .OrderBy(r => r.Start);

                var action = ModificationType.Reorder;
                // Merged source and destination ranges are paired by sorted order. Each pair
                // collects the items of every move whose single-item At and To fall inside it. The
                // Modification constructor throws if a pair differs in length.
                var coallescedModifications = fromRanges.Zip(toRanges, 
                    (from, to) => new Modification(action,
                    from m in vectorMovements
                    where @from.Contains(m.At)
                    && to.Contains(m.To.Value)
                    from i in m.Modified
                    select i,
                    from, to));

                foreach(var modification in coallescedModifications)
                {
                    yield return modification;
                }
            }
        }

        IEnumerable<Modification> DetermineReordering()
        {
            // Only items present in both collections can be reordered.
            var intersection = new HashSet<T>(InitialCollection, EqualityComparitor);
            intersection.IntersectWith(FinalCollection);
                
            var initialPositions = InitialCollectionIndex.Value;
            var finalPositions = FinalCollectionIndex.Value;

            var action = ModificationType.Reorder;
            // Every shared item becomes a one-item move from its initial index to its final index,
            // and items that stay in place are filtered out.
            var vectorOrderedMovements = from e in intersection
                select new Modification(action, e,
                    new Range(initialPositions[e], 1),
                    new Range(finalPositions[e], 1))
                    into m
                    where m.Vector != 0 // only interested in reorders for now.
                    select m;

            var reOrderingCandidates = CoallesceMovements(vectorOrderedMovements);

            if (!reOrderingCandidates.Any())
            {
                return new List<Modification> { };
            }

            // Longer blocks are examined first, and within equal lengths the smaller Vector comes
            // first.
            var orderedMovements = reOrderingCandidates
                .OrderByDescending(m => m.At.Length)
                .ThenBy(m => m.Vector).ToList();

            long insertionOffset = 0, subtractionOffset = 0;

            // Holds the moves still considered real. Entries removed here are skipped later in the
            // loop, and the surviving set is what gets returned.
            var rangesActive = new HashSet<Modification>(orderedMovements);
            foreach(var movement in orderedMovements)
            {
                if(!rangesActive.Any()) break;
                if(!rangesActive.Contains(movement)) continue;
                insertionOffset = InsertionOffset(rangesActive, movement);
                subtractionOffset = SubtractionOffset(rangesActive, movement);

                // The net shift explained by other changes. For example, an item going from index
                // 3 to 5 with two items inserted before index 5 and nothing subtracted has Vector
                // 2 and offset 2, so it is discarded.
                var relevantMovementOffset = insertionOffset - subtractionOffset;
                if(movement.Vector - relevantMovementOffset == 0)
                {
                    /*this was a superfluous movement,
                    the apparent movement was entirely due
                    to subtractions and/or insertions. We
                    safely discard these and proceed.*/
                    rangesActive.Remove(movement) ;
                }
            }
            return rangesActive.OrderBy(m => m.At.Start);
        }

        long InsertionOffset(IEnumerable<Modification> movements, Modification movement)
        {
            // Insertion ranges ending before this move's destination start push it right. Reading
            // Insertions here triggers its computation.
            var offsetInsertions = from m in Insertions
                where m.To.Value.Maximum < movement.To.Value.Start
                select m;
            // Other active moves that start after this one but land before it also push it right,
            // by their length.
            var interferingMovements = from m in movements
                where m.At.Minimum > movement.At.Maximum
                && m.To.Value.Maximum < movement.To.Value.Minimum
                select m;
            return offsetInsertions.Sum(m => (long) m.To.Value.Length)
                + interferingMovements.Sum(m => (long) m.To.Value.Length);
        }

        long SubtractionOffset(IEnumerable<Modification> movements, Modification movement)
        {
            // Subtraction ranges ending before this move's initial start pull it left.
            var offsetSubtractions = from m in Subtractions
                where m.At.Maximum < movement.At.Start
                select m;
            // Active moves that start before this one but land after it also pull it left, by
            // their length.
            var interferingMovements = from m in movements
                where m.At.Maximum < movement.At.Start
                && m.To.Value.Minimum > movement.To.Value.Maximum
                select m;
            return offsetSubtractions.Sum(m => (long) m.At.Length)
                + interferingMovements.Sum(m => (long) m.At.Length);
        }

        public IEnumerable<Modification> Replacements
        {
            get
            {
                if(CachedReplacements == null)
                {
                    CachedReplacements = DetermineReplacements();
                }
                return CachedReplacements;
            }
        }

        IEnumerable<Modification> CachedReplacements { get; set; } = null;

        IEnumerable<Modification> DetermineReplacements()
        {
            // Without an IChangeComparer there is no notion of changed state, so no replacements
            // are reported.
            var changeComparitor = EqualityComparitor as IChangeComparer<T>;
            if(changeComparitor == null) yield break;
            var initialPositions = InitialCollectionIndex.Value;
            var finalPositions = FinalCollectionIndex.Value;
            var sharedElements = new HashSet<T>(InitialCollection, EqualityComparitor);
            sharedElements.IntersectWith(FinalCollection);
            var sharedElementPositions = from e in sharedElements
                select new { Initial = initialPositions[e], Final = finalPositions[e] };
            // Keeps shared items whose initial and final instances differ in state. ElementAt
            // looks them up by their indexed positions.
            var sharedElementPositionsWithChanges = from p in sharedElementPositions
                where DetectReplacement(changeComparitor, InitialCollection.ElementAt(p.Initial), FinalCollection.ElementAt(p.Final))
                select p;
            // Changed items are first grouped by their final positions, giving one Modification
            // per final range.
            var finalRangesWithChanges = Range.FromIndices(
                sharedElementPositionsWithChanges.Select(p => p.Final));
            var finalRangeModifications = from r in finalRangesWithChanges
                select new Modification(ModificationType.Replacement, FinalCollection.ElementsInRange(r), r, r);
            
            foreach(var modification in finalRangeModifications)
            {
                // The items of a final range may come from scattered initial positions, so that
                // range is split into sub-ranges by initial index.
                var initialRanges = Range.FromIndices(
                        modification.Modified.Select(e => initialPositions[e])).ToList();
                uint rangeOffset = 0;
                foreach(var initialRange in initialRanges)
                {
                    // rangeOffset walks through the final range slice by slice. For example, a
                    // final range at 10 whose items came from initial ranges of lengths 2 and 1
                    // yields slices at 10 (length 2) and 12 (length 1).
                    var modifiedSlice = new Range((int)rangeOffset, initialRange.Length);
                    var finalRange = new Range(modification.At.Start + (int)rangeOffset, initialRange.Length);
                    rangeOffset += initialRange.Length;
                    yield return new Modification(ModificationType.Replacement,
                        modification.Modified.ElementsInRange(modifiedSlice), 
                        initialRange, finalRange);
                }
            }
        }    

        static bool DetectReplacement(IChangeComparer<T> comparitor, T initial, T final)
        {
            if(comparitor == null) return false;
            // Differing state hash codes count as a change straight away. Otherwise StateChanged
            // makes the decision.
            if(comparitor?.GetStateHashCode(initial) != comparitor?.GetStateHashCode(final))
            {
                return true;
            }
            return comparitor.StateChanged(initial, final);
        }

        public bool ItemsSubtracted
        {
            get
            {
                var set = new HashSet<T>(InitialCollection, EqualityComparitor);
                set.ExceptWith(FinalCollection);
                return set.Any();
            }
        }
        public IEnumerable<Modification> Subtractions
        {
            get
            {
                if(CachedSubtractions == null)
                {
                    CachedSubtractions = DetermineSubtractions();
                }
                return CachedSubtractions;
            }
        }

        IEnumerable<Modification> CachedSubtractions { get; set; } = null;

        IEnumerable<Modification> DetermineSubtractions()
        {
            // Items present initially but gone from the final collection.
            var subtractionSet = new HashSet<T>(InitialCollection, EqualityComparitor);
            subtractionSet.ExceptWith(FinalCollection);

            if(subtractionSet.Count == 0) return new List<Modification>();

            var positionIndex = InitialCollectionIndex.Value;
            var positions = from i in subtractionSet select positionIndex[i] into p orderby p select p;
            var subtractionRanges = Range.FromIndices(positions);
            var action = ModificationType.Subtraction;
            // Subtractions have no destination range, so To is null and Vector is 0. The Select is
            // deferred and re-runs on each enumeration.
            return subtractionRanges.Select(r => new Modification(action, InitialCollection.ElementsInRange(r), r, null));            
        }        

    }
}
