/*
 * Classifies TuneIn guide ids by their first character and turns parsed child entries into body
 * entries. The station, show, episode and genre checks all go through the string overloads. These
 * return false on a null or empty id and compare the prefix ignoring case. The IBody and IChild
 * overloads only read Id and pass it on. IsValid uses its own prefix list instead, so an id
 * starting with "u" or "t" can pass IsStation or IsEpisode yet fail IsValid.
 */
using CyreTro.MediaEndpoint.Support;
using System;
using System.Collections.Generic;

namespace CyreTro.TuneIn
{
    public static class Extensions
    {
         /// <summary>
         /// Prefixes accepted by IsValid; their order does not matter, since every entry is tested.
         /// </summary>
         static List<string> kValidIdPrefixes = new List<string>() { "s", "p", "r", "c", "f", "g" };

        /// <summary>
        /// True only for a non-empty id whose first character is one of kValidIdPrefixes; this check is
        /// case-sensitive, unlike the Is* checks below.
        /// </summary>
        public static bool IsValid(this IBody aBody)
        {
            if (string.IsNullOrEmpty(aBody.Id) == true) return false;
            else
            {
                bool found = false;

                // The loop does not stop at the first match; the result is the OR of all prefix
                // tests. For example, "s123" matches "s" and returns true, while "S123" matches
                // nothing.
                foreach (string prefix in kValidIdPrefixes)
                {
                    found |= aBody.Id.StartsWith(prefix);
                }

                return found;
            }
        }

        public static bool IsStation(this IBody body) => IsStation(body.Id);
        public static bool IsStation(this IChild child) => IsStation(child.Id);
        public static bool IsStation(this string id) {
            return string.IsNullOrEmpty(id) == false && (id.StartsWith("s", StringComparison.OrdinalIgnoreCase) || id.StartsWith("u", StringComparison.OrdinalIgnoreCase));
        }

        public static bool IsShow(this IBody body) => IsShow(body.Id);
        public static bool IsShow(this IChild child) => IsShow(child.Id);
        public static bool IsShow(this string id)
        {
            return string.IsNullOrEmpty(id) == false && id.StartsWith("p", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Accepts ids starting with s, u or p in either case.
        /// </summary>
        public static bool IsStationOrShow(this IBody body)
        {
            return string.IsNullOrEmpty(body.Id) == false && (IsStation(body.Id) || IsShow(body.Id));
        }
        public static bool IsStationOrShow(this IChild child)
        {
            return string.IsNullOrEmpty(child.Id) == false && (IsStation(child.Id) || IsShow(child.Id));
        }

        public static bool IsShowOrEpisode(this string id)
        {
            return string.IsNullOrEmpty(id) == false && (id.StartsWith("t", StringComparison.OrdinalIgnoreCase) || id.StartsWith("p", StringComparison.OrdinalIgnoreCase));
        }

        public static bool IsEpisode(this string id)
        {
            return string.IsNullOrEmpty(id) == false && id.StartsWith("t", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsGenre(this IChild child)
        {
            return string.IsNullOrEmpty(child.Id) == false && IsGenre(child.Id);
        }

        public static bool IsGenre(this string id)
        {
            return string.IsNullOrEmpty(id) == false && id.StartsWith("g", StringComparison.OrdinalIgnoreCase);
        }


        /// <summary>
        /// A null or empty Text counts as invalid. Otherwise the text is lowercased invariantly and
        /// searched for any of four phrases, so "No Results For jazz" yields true.
        /// </summary>
        public static bool IsInvalidSearchResult(this IBody body)
        {
            if(string.IsNullOrEmpty(body.Text) == true) return true;
            else
            {
                string lower = body.Text.ToLowerInvariant();

                return lower.Contains("no results for") == true || lower.Contains("not playable") == true || lower.Contains("other results:") == true || lower.Contains("did you mean");
            }
        }

        public static ISnapshot<IBody> ChildToBody(this IEnumerable<IChild> children)
        {
            List<IBody> retlist = new List<IBody>();

            // Each element must really be a Child, because the foreach casts it; any other IChild
            // implementation throws InvalidCastException.
            foreach(Child child in children)
            {
                // Playing takes the child's NowPlaying id, not its Playing text, and Key and
                // Children stay unset in the new Body.
                retlist.Add(new Body()
                {
                    Text = child.Text,
                    Client = child.Client,
                    CurrentTrack = child.CurrentTrack,
                    Id = child.Id,
                    Image = child.Image,
                    isPreset = child.isPreset,
                    Link = child.Link,
                    Playing = child.NowPlaying,
                    Type = child.Type
                });
            }

            return new ListSnapshot<IBody>(retlist);
        }
    }
}
