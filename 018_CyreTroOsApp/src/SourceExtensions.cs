using System;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Os.App
{
    public static class SourceExtensions
    {
        #region IsSource for data/serializables

        private const string kRoonSystemName = "Roon";

        #endregion

        /// <summary>
        /// Any type not listed here, for example Disc, Digital or Analog, counts as external.
        /// </summary>
        private static readonly HashSet<string> internalSourceTypes = new HashSet<string>()
        {
            // These are classed as sources and shown on the 'selected source' UI but do
            // not leave the device to play via another client so are not classed by this
            // library as (manageable) external sources. (UPnPAV, NetAux and Private are
            // not typically shown on the 'selected source' UI.)
            "Playlist",     // ohMediaPlayer /Playlist UPnPAV
            "Radio",        // ohRadio
            "UpnpAv",       // UPnPAV
            "NetAux",       // ohNet NetAux UPnPAV
            "Spotify",      // currently only used for Spotify 'on-box' via Spotify Connect
            "Receiver",     // Experimental Receiver mode
            "Single",       // Single Source - sources converted to this type when selected in S1 compatible mode
            "Pins",         // ohPins Transient Pin-It Reverse UPnPAV
            "Scd",          // ohScd Song-Cast Display : UPnPAV proxy client source
            "Private",      // For use by 3rd party apps
            // There are other local sources that are not included here (they are external
            // sources).
        };

        public const string kSourceTypePlaylist = "Playlist";
        public const string kSourceTypeRadio = "Radio";
        public const string kSourceTypeUPnPAV = "UpnpAv";
        public const string kSourceTypeNetAux = "NetAux";
        public const string kSourceTypeSpotify = "Spotify";
        public const string kSourceTypeReceiver = "Receiver";
        public const string kSourceTypeSingle = "Single";
        public const string kSourceTypePins = "Pins";
        public const string kSourceTypeScd = "Scd";
        public const string kSourceTypeDisc = "Disc";
        public const string kSourceTypePrivate = "Private";
        public const string kSourceTypeDigital = "Digital";
        public const string kSourceTypeAnalog = "Analog";

        /// <summary>
        /// A null source is never external, playlist, radio and so on; every Is...Source helper
        /// returns false for null.
        /// </summary>
        public static bool IsExternal(this ITopologySource source) => source != null && IsSourceExternal(source.Type);

        /// <summary>
        /// Matching is exact and case-sensitive, so "playlist" would count as external.
        /// </summary>
        public static bool IsSourceExternal(string sourceType) => !internalSourceTypes.Contains(sourceType);

        public static bool IsPlaylistSource(this ITopologySource source) => source != null && IsPlaylistSourceType(source.Type);
        public static bool IsPlaylistSourceType(string sourceType) => sourceType == kSourceTypePlaylist;

        public static bool IsRadioSource(this ITopologySource source) => source != null && IsRadioSourceType(source.Type);
        public static bool IsRadioSourceType(string sourceType) => sourceType == kSourceTypeRadio;

        public static bool IsReceiverSource(this ITopologySource source) => source != null && IsReceiverSourceType(source.Type);
        public static bool IsReceiverSourceType(string sourceType) => sourceType == kSourceTypeReceiver;

        public static bool IsSingleSource(this ITopologySource source) => source != null && source.Type == kSourceTypeSingle;
        public static bool IsSingleSourceType(string sourceType) => sourceType == kSourceTypeSingle;

        public static bool IsDiscSource(this ITopologySource source) => source != null && IsDiscSourceType(source.Type);
        public static bool IsDiscSourceType(string sourceType) => sourceType == kSourceTypeDisc;

        public static bool IsUPnPAVSource(this ITopologySource source) => source != null && IsUPnPAVSourceType(source.Type);
        public static bool IsUPnPAVSourceType(string sourceType) => sourceType == kSourceTypeUPnPAV;

        public static bool IsNetAuxSource(this ITopologySource source) => source != null && IsNetAuxSourceType(source.Type);
        public static bool IsNetAuxSourceType(string sourceType) => sourceType == kSourceTypeNetAux;

        public static bool IsSpotifySource(this ITopologySource source) => source != null && IsSpotifySourceType(source.Type);
        public static bool IsSpotifySourceType(string sourceType) => sourceType == kSourceTypeSpotify;

        public static bool IsPinsSource(this ITopologySource source) => source != null && IsPinsSourceType(source.Type);
        public static bool IsPinsSourceType(string sourceType) => sourceType == kSourceTypePins;

        public static bool IsRoonSource(this ITopologySource source) => source != null && source.SystemName == kRoonSystemName;

        /// <summary>
        /// Unlike the other helpers this does not guard against a null source.
        /// </summary>
        public static bool IsConfigured(this ITopologySource source) => IsSourceConfigured(source.Name, source.SystemName);

        public const string kDefaultPhonoName       = "PHONO";
        public const string kDefaultFrontAuxName    = "FRONT AUX";
        public const string kDefaultAnalogAuxName   = "ANALOG AUX";
        public const string kDefaultAnalogKnektName = "ANALOG KNEKT";
        public const string kDefaultHdmiArcName     = "HDMI ARC";
        public const string kDefaultHdmiName        = "HDMI";
        public const string kDefaultAnalogName      = "ANALOG";
        public const string kDefaultSpdifName       = "SPDIF";
        public const string kDefaultTosLinkName     = "TOSLINK";
        public const string kDefaultBalancedName    = "BALANCED";
        public const string kDefaultExaktName       = "EXAKT";

        /// <summary>
        /// Inputs that exist only once, so their bare default name means unconfigured.
        /// </summary>
        private static readonly HashSet<string> nonNumberedSources = new HashSet<string>()
        {
            kDefaultPhonoName,
            kDefaultFrontAuxName,
            kDefaultAnalogAuxName,
            kDefaultAnalogKnektName,
            kDefaultHdmiArcName,
        };

        /// <summary>
        /// Returns true when the user has renamed the input, for example "Kitchen TV" gives true
        /// and "HDMI 2" gives false.
        /// </summary>
        public static bool IsSourceConfigured(string sourceName, string sourceSystemName)
        {
            // Throws on a null name; the upper-cased copy is used for the set lookup, which is
            // case-sensitive.
            string upperSourceName = sourceName.ToUpperInvariant();
            if (!string.IsNullOrWhiteSpace(sourceSystemName))
            {
                // If source has a system name then it's by definition just been renamed.
                return !string.Equals(sourceName, sourceSystemName, StringComparison.OrdinalIgnoreCase);
            }

            // Source may just use it's default name, which means its unconfigured
            if (nonNumberedSources.Contains(upperSourceName))
            {
                // These inputs do not support multiple instances. Anything beyond
                // this point MUST support multiple instances. They are all prefixed
                // with HDMI, ANALOG, SPDIF, TOSLINK or BALANCED and have a number
                // appended to them for the Nth instance.
                return false;
            }

            // Handle Numbered default names preceded by input type
            // Input Type :: default name
            // -                source default name
            // ----------------------------------
            // HDMI             HDMI 1
            // ANALOG AUX       ANALOG 1 (etc)
            // SPDIF            SPDIF 1
            // TOSLINK          TOSLINK 1
            // BALANCED         BALANCED 1
            // EXAKT            EXAKT 1
            if (upperSourceName.StartsWithNameOf(kDefaultHdmiName))
            {
                // Order matters only where prefixes overlap; "HDMI ARC" is already handled by the
                // set above.
                return HasNumberedSourceBeenNamed(upperSourceName, kDefaultHdmiName);
            }
            if (upperSourceName.StartsWithNameOf(kDefaultAnalogName))
            {
                // Also catches "ANALOG AUX 2" and "ANALOG KNEKT 2", whose suffix does not parse as
                // a number, so they count as renamed.
                return HasNumberedSourceBeenNamed(upperSourceName, kDefaultAnalogName);
            }
            if (upperSourceName.StartsWithNameOf(kDefaultSpdifName))
            {
                return HasNumberedSourceBeenNamed(upperSourceName, kDefaultSpdifName);
            }
            if (upperSourceName.StartsWithNameOf(kDefaultTosLinkName))
            {
                return HasNumberedSourceBeenNamed(upperSourceName, kDefaultTosLinkName);
            }
            if (upperSourceName.StartsWithNameOf(kDefaultBalancedName))
            {
                return HasNumberedSourceBeenNamed(upperSourceName, kDefaultBalancedName);
            }
            if (upperSourceName.StartsWithNameOf(kDefaultExaktName))
            {
                return HasNumberedSourceBeenNamed(upperSourceName, kDefaultExaktName);
            }

            // all else assume it has been named by user
            return true;
        }

        /// <summary>
        /// Prefix test is case-insensitive, so "Hdmi 2" matches "HDMI".
        /// </summary>
        private static bool StartsWithNameOf(this string sourceName, string defaultName)
        {
            return sourceName.StartsWith(defaultName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when the text after the default prefix is not an unsigned number: "HDMI 3" gives
        /// false, and "HDMI Box" gives true.
        /// </summary>
        private static bool HasNumberedSourceBeenNamed(string sourceName, string defaultName)
        {
            // Nth instance default names e.g. "HDMI 3", "ANALOG 2", etc
            // All Nth instance inputs have the name formatted as DEFNAME Nth WHERE Nth starts at 1 (first instance).
            if (sourceName.Length == defaultName.Length)
            {
                // This is the default name for the 1st instance of the input.
                return false;
            }
            // Anything beyond this MUST have a number appened to it for its instance number.
            uint num;
            // uint.TryParse allows the leading space, so " 3" parses; "-1" or an empty tail do
            // not, and count as renamed.
            return !uint.TryParse(sourceName.Substring(defaultName.Length), out num);
        }
    }
}
