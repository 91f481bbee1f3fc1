/*
 * Counts how many entries of an ascending list fall under each letter, producing a 28-slot map:
 * slot 0 for entries sorting before "A", slots 1 to 26 for A through Z, and slot 27 for entries
 * after "Z". Only the first character of each entry is compared, using the held CompareInfo and
 * the given options. The media-item overloads first read one tag's string from each item, and can
 * strip a leading "the " or set aside trailing "[...]" entries before counting. An empty input, or
 * an entry that breaks the order, logs a line and gives null instead of a map.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;

using meldaTo;
namespace CyreTro.Os.App
{
    public class AlphaMapper
    {
        /// <summary>
        /// Culture rules used for every ordering test; the one-argument constructor takes the
        /// current culture's.
        /// </summary>
        private readonly CompareInfo iCompareInfo;
        private readonly ILog iLog;
        public AlphaMapper(ILog aLog) : this(CultureInfo.CurrentCulture.CompareInfo, aLog)
        {
        }

        public AlphaMapper(CompareInfo aCompareInfo, ILog aLog)
        {
            iCompareInfo = aCompareInfo;
            iLog = aLog;
        }

        public bool IsLessThan(String aString1, String aString2, CompareOptions aOptions)
        {
            return (iCompareInfo.Compare(aString1, aString2, aOptions) < 0);
        }

        public bool IsGreaterThan(String aString1, String aString2, CompareOptions aOptions)
        {
            return (iCompareInfo.Compare(aString1, aString2, aOptions) > 0);
        }

        /// <summary>
        /// Lazily reduces each entry to its first character; null or empty entries become a
        /// one-character "\0" string, so every input still yields one element and Substring never
        /// sees an empty string.
        /// </summary>
        private IEnumerable<string> GetFirstCharacters(IEnumerable<string> aValues)
        {
            foreach (string entry in aValues)
            {
                if (entry == null || entry == String.Empty)
                {
                    yield return new string('\0', 1);
                }
                else
                {
                    yield return entry.Substring(0, 1);
                }
            }
        }

        public IEnumerable<UInt32> CreateAlphaMap(IEnumerable<string> aValues)
        {
            return CreateAlphaMap(aValues, CompareOptions.IgnoreCase);
        }

        public IEnumerable<UInt32> CreateAlphaMap(IEnumerable<string> aValues, CompareOptions aOptions)
        {
            IEnumerable<string> first = GetFirstCharacters(aValues);
            UInt32[] alphaList = new UInt32[28];
            IEnumerator<string> iterator = first.GetEnumerator();
            // map is the slot being filled; nNItems is the zero-based position of iterator.Current
            // in aValues, used only to fetch the offending original string for the log.
            int map = 0;
            int nNItems = 0;
            // An empty sequence gives null, not an all-zero map.
            if (!iterator.MoveNext())
            {
                iLog.Write("AlphaMap: failed alphamap due to no iterable items");
                return null;
            }
            string lastString = null;
            String alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            for (int i = 0; i < alphabet.Length; i++)
            {
                char letter = alphabet[i];
                string value = new string(letter, 1);
                // Slot i counts entries below letter i, which are those starting with the previous
                // letter (slot 0 takes anything below "A"). Example for "Apple","Bee": at 'A'
                // nothing is below, at 'B' "A" goes into slot 1, at 'C' "B" goes into slot 2, and
                // the sequence ends, so the map is returned.
                while (IsLessThan(iterator.Current, value, aOptions))
                {
                    alphaList[map]++;
                    if (!iterator.MoveNext())
                    {
                        return alphaList;
                    }
                    nNItems++;
                    // An entry below the previous letter boundary means the input was not sorted.
                    // Example: "B" then "A" is caught at letter 'C' with lastString "B", which
                    // logs "A < B" and returns null. This check runs only in this loop, not for
                    // entries at or after Z.
                    if (lastString != null)
                    {
                        if (IsLessThan(iterator.Current, lastString, aOptions))
                        {
                            // Re-enumerates aValues to log the full original string at that
                            // position rather than its first character.
                            string which = aValues.Skip(nNItems).Take(1).Single();
                            iLog.Write(string.Format("AlphaMap: failed alphamap due to {0} < {1}", which, lastString));
                            return null;
                        }
                    }
                }
                lastString = value;
                map++;
            }
            // map is 26 here; entries not above "Z" under the options, meaning those starting with
            // Z, are counted in this slot.
            while (!IsGreaterThan(iterator.Current, "Z", aOptions))
            {
                alphaList[map]++;
                if (!iterator.MoveNext())
                {
                    return alphaList;
                }
            }
            map++;

            // Everything left sorts after "Z" and goes into slot 27 with no further order checks.
            while (true)
            {
                alphaList[map]++;
                if (!iterator.MoveNext())
                {
                    return alphaList;
                }
            }
        }

        /// <summary>
        /// Null or numeric tags are refused with a log and null. Missing tag values count as empty
        /// strings, and articled tags lose a leading "the " before the default case-insensitive map
        /// is built.
        /// </summary>
        public IEnumerable<UInt32> CreateAlphaMap(IEnumerable<IMediaDatum> aValues, ITag aTag)
        {
            if (aTag == null || aTag.IsNumeric)
            {
                iLog.Write(String.Format("AlphaMap: failed alphamap due to null or numeric tag"));
                return null;
            }
            IEnumerable<string> values = GetTagValues(aValues, aTag);
            if (aTag.IsArticled)
            {
                values = RemoveArticle(values);
            }
            return CreateAlphaMap(values);
        }

        /// <summary>
        /// True only for strings of three or more characters wrapped in '[' and ']', so "[]" does
        /// not count.
        /// </summary>
        private bool IsBracketed(string aValue)
        {
            if (aValue.Length > 2)
            {
                if (aValue[0] == '[' && aValue[aValue.Length-1] == ']')
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Counts leading bracketed entries and stops at the first one that is not bracketed; given
        /// a reversed list, it counts the trailing ones.
        /// </summary>
        private UInt32 InitialBracketedElements(IEnumerable<string> aValues)
        {
            UInt32 count = 0;
            foreach (string entry in aValues)
            {
				if (IsBracketed(entry))
                {
					count++;
                }
				else{
					break;
                }
            }
			return count;
        }


        /// <summary>
        /// Yields aMap unchanged except that aValue is added to its final element. The map is
        /// counted first so the countdown reaches 1 on the last entry. Example: a last slot of 2
        /// plus 3 bracketed entries gives 5.
        /// </summary>
        private IEnumerable<uint> AddToLast ( IEnumerable<uint> aMap, uint aValue)
		{
			var count = aMap.Count();
            foreach (uint entry in aMap)
            {
                if (count-- == 1)
                {
					yield return entry + aValue;
                }
                else
                {
                    yield return entry;
                }
            }
        }

        /// <summary>
        /// Trailing bracketed values are cut off before mapping and then added to the last slot,
        /// which is the after-"Z" bucket of a 28-slot map. If the first case-insensitive attempt
        /// fails, it retries once with a leading "the " removed; a second failure returns null.
        /// </summary>
        public IEnumerable<uint> CreateAlphaMapAuto(IEnumerable<IMediaDatum> aValues, ITag aTag)
        {
			if (aTag == null || aTag.IsNumeric){
				iLog.Write(String.Format("AlphaMap: failed alphamap due to null or numeric tag"));
				return null;
			}
			// values is lazy, so Reverse, Count and Take each read the tags from aValues again.
			IEnumerable<string> values = GetTagValues( aValues, aTag );
			UInt32 bracketed = InitialBracketedElements( values.Reverse() );
			IEnumerable<string> unBracketed = values.Take(values.Count()-(int)bracketed);
            IEnumerable<UInt32> map = CreateAlphaMap( unBracketed, CompareOptions.IgnoreCase );
			if (map != null){
                       return AddToLast(map, bracketed);
            }
			iLog.Write(String.Format("AlphaMap: failed first attempt, retry removing article"));
			map = CreateAlphaMap( RemoveArticle(unBracketed), CompareOptions.IgnoreCase );
			if (map != null){
                        return AddToLast(map, bracketed);
            }
				iLog.Write(String.Format("AlphaMap: failed second attempt after removing article"));
			return null;
        }

        private IEnumerable<string> GetTagValues(IEnumerable<IMediaDatum> aValues, ITag aTag)
        {
            foreach (IMediaDatum entry in aValues)
            {
                IMediaValue value = entry[aTag];
                if (value != null)
                {
                    yield return value.Value;
                }
                else
                {
                    yield return string.Empty;
                }
            }
        }

        /// <summary>
        /// Drops the first four characters when an entry starts with "the " in any case, so "The
        /// Beatles" becomes "Beatles".
        /// </summary>
        private IEnumerable<string> RemoveArticle(IEnumerable<string> aValues)
        {
            foreach (string value in aValues)
            {
                if (value.StartsWith("the ", StringComparison.OrdinalIgnoreCase))
                {
                    yield return value.Substring(4);
                }
                else
                {
                    yield return value;
                }
            }
        }
    }
}
