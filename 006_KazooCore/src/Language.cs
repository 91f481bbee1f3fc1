/*
 * Parses a BCP 47 style language tag into primary, extended, script and region parts. The
 * constructor throws ArgumentException when the code is blank or does not parse. Parsing walks the
 * hyphen-separated tags in order, takes each optional part only where the next tags meet its
 * length rule, and allows at most one of each.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;

namespace Kazoo.Core
{
    public class Language
    {
        private const int kLengthExtendedTag = 3;
        private const int kLengthScriptTag = 4;
        private const int kMaxTagCountDefault = 1;
        private const int kMaxLengthPrimaryTag = 3;
        private const int kMaxLengthRegionTag = 3;
        private const int kMinLengthPrimaryTag = 2;
        private const int kMinLengthRegionTag = 2;

        public string ExtendedCode { get; private set; }
        public string LanguageCode { get; private set; }
        public string PrimaryCode { get; private set; }
        public string RegionCode { get; private set; }
        public string ScriptCode { get; private set; }

        /// <summary>
        /// Exactly three letters. A three-letter tag right after the primary is always taken as
        /// extended, before script and region are tried.
        /// </summary>
        private static bool ValidExtendedTag(string tag)
        {
            var length = (tag ?? "").Length;
            return length == kLengthExtendedTag && tag.ToCharArray().All(c => char.IsLetter(c));
        }

        private static bool ValidPrimaryTag(string tag)
        {
            var length = (tag ?? "").Length;
            return length <= kMaxLengthPrimaryTag && length >= kMinLengthPrimaryTag;
        }

        /// <summary>
        /// Two or three characters, and a three-character region must be all digits, so "419"
        /// passes and "USA" fails.
        /// </summary>
        private static bool ValidRegionTag(string tag)
        {
            var length = (tag ?? "").Length;
            var OK = (length <= kMaxLengthRegionTag && length >= kMinLengthRegionTag);
            if (OK && length == kMaxLengthRegionTag)
            {
                OK = tag.ToCharArray().All(c => char.IsDigit(c));
            }
            return OK;
        }

        private static bool ValidScriptTag(string tag)
        {
            var length = (tag ?? "").Length;
            return length == kLengthScriptTag;
        }

        /// <summary>
        /// For "zh-yue-Hant-HK" this gives primary "zh", extended "yue", script "Hant" and region
        /// "HK". Tags after the region are not examined.
        /// </summary>
        private bool Parse(string bcp47Code)
        {
            IEnumerable<string> tags = bcp47Code.Split('-');
            var primaryTag = tags.FirstOrDefault();
            // The primary tag is checked only for length, 2 to 3 characters, not for letters.
            if (!ValidPrimaryTag(primaryTag)) return false;
            PrimaryCode = primaryTag;

            // drop primary tag
            tags = tags.Skip(1);
            // extended tag
            var extendedTag = tags.TakeWhile(x => ValidExtendedTag(x));
            // TakeWhile collects consecutive matches. So two extended tags in a row, as in
            // "zh-yue-cmn", make the count 2 and fail the parse.
            if (extendedTag.Count() > kMaxTagCountDefault) return false;
            ExtendedCode = extendedTag.FirstOrDefault();

            // drop extended tags
            tags = tags.Skip(extendedTag.Count());
            // script tag
            var scriptTag = tags.TakeWhile(x => ValidScriptTag(x));
            if (scriptTag.Count() > kMaxTagCountDefault) return false;
            ScriptCode = scriptTag.FirstOrDefault();

            // drop script tag
            tags = tags.Skip(scriptTag.Count());
            // region tag
                var regionTag = tags.TakeWhile(x => ValidRegionTag(x));
            if (regionTag.Count() > kMaxTagCountDefault) return false;
            RegionCode = regionTag.FirstOrDefault();

            // drop region tag
            tags = tags.Skip(regionTag.Count());
                return true;
        }

        public Language(string languageCode)
        {
            // Blankness is tested on a trimmed copy, but the untrimmed string is stored and
            // parsed.
            var trimmedIdentifier = (languageCode ?? "").Trim();
            if (string.IsNullOrEmpty(trimmedIdentifier))
            {
                throw new ArgumentException("undefined language code");
            }

            LanguageCode = languageCode;
            if (!Parse(languageCode))
            {
                throw new ArgumentException("invalid language code");
            }
        }
    }
}
