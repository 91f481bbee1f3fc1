/*
 * Turns a room's now-playing info into an artwork reference for binding. It uses the track's
 * artwork URI when present, otherwise an icon key chosen from the active input channel. The
 * converter parameter selects the Spotify logo override or high-resolution artwork. It returns
 * null when there is no room or its metadata is missing or disabled. It returns an empty string
 * when there is neither artwork nor a recognised channel.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;
using CyreTro.Os.App;

namespace Kazoo.Core.ValueConverters
{
    public class RoomInfoArtworkValueConverter : MvxValueConverter<IRoomInfo, String>
    {
        protected override string Convert(
            IRoomInfo aRoomInfo, Type aTargetType, object aParameter, CultureInfo aCulture)
        {
            if (aRoomInfo == null || aRoomInfo.Metadata == null || !aRoomInfo.Metadata.Enabled)
            {
                return null;
            }
            // The logo override applies only to Spotify channels given exactly the string
            // replacespotifyartworkwithlogo. For other channels that string fails the boolean
            // parse below, and ordinary artwork is used.
            if (aRoomInfo.Channel?.Type == "Spotify" && aParameter is string && (string)aParameter == "replacespotifyartworkwithlogo")
            {
                return "spotify";
            }

            var model = Mvx.Resolve<IModel>();
            var tagManager = model.TagManager;
            var value = aRoomInfo.Metadata.Metadata[tagManager.Audio.Artwork];

            if (value == null) 
            {
                if (aRoomInfo.Channel?.Enabled == true)
                {
                    if (aRoomInfo.Channel.Type == "Digital" ||
                        aRoomInfo.Channel.Type == "Analog" ||
                        aRoomInfo.Channel.Type == "Hdmi")
                    {
                        if (!string.IsNullOrEmpty(aRoomInfo.Channel.Name))
                        {
                            // The name is lowercased and stripped of everything but letters and
                            // digits, then tested in order, so the first match wins. Examples:
                            // Phono In (RCA) becomes phonoinrca and maps to input_type_analog_rca;
                            // Front Aux becomes frontaux and maps to the 3.5 mm icon; an unmatched
                            // name falls through to input_type_default.
                            RegexOptions options = RegexOptions.IgnoreCase;
                            Regex regex = new Regex("[^a-zA-Z0-9]*", options);
                            string normName = regex.Replace(aRoomInfo.Channel.Name.ToLowerInvariant(), string.Empty);

                            if (normName.Contains("spdif"))
                            {
                                return "input_type_spdif";
                            }

                            if (normName.Contains("analog") || normName.Contains("phono"))
                            {
                                return "input_type_analog_rca";
                            }

                            if (normName.Contains("tos")) 
                            {
                                return "input_type_tos";
                            }

                            if (normName.Contains("hdmi"))
                            {
                                return "input_type_hdmi";
                            }

                            if (normName.Contains("balanced"))
                            {
                                return "input_type_analog_balanced";
                            }

                            if (normName == "frontaux")
                            {
                                return "input_type_analog_3point5mm";
                            }
                        }
                        return "input_type_default";
                    }

                    if (aRoomInfo.Channel.Type == "Receiver")
                    {
                        return "songcast";
                    }

                    if (aRoomInfo.Channel.Type == "Disc")
                    {
                        return "input_type_default";
                    }
                }

                return string.Empty;
            }

            else
            {
                bool useHighResArtwork = false;
                // A bool parameter is used as is and a string is parsed as a boolean, so true or
                // True selects high-resolution artwork. Anything else, including null or an
                // unparsable string, keeps the plain artwork value.
                if (aParameter != null)
                {
                    if (aParameter is Boolean)
                    {
                        useHighResArtwork = (bool)aParameter;
                    }
                    else if (aParameter is String)
                    {
                        bool.TryParse((string)aParameter, out useHighResArtwork);
                    }
                }
                    
                if (useHighResArtwork)
                {
                    return tagManager.GetHighResArtworkUri(aRoomInfo.Metadata.Metadata);
                }
                else
                    return value.Value;
            }
        }
    }
}
