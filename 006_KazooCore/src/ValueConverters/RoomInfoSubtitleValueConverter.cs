/*
 * Chooses a room's subtitle line: the metatext title when metatext is enabled and non-empty,
 * otherwise the metadata artist, otherwise an empty string. Missing metadata does not stop the
 * lookup; only metadata that is present but disabled does, so metatext can still supply the text.
 */
using System;
using System.Globalization;

using MvvmCross.Platform;
using MvvmCross.Platform.Converters;

using CyreTro.Os.App;


namespace Kazoo.Core.ValueConverters
{
    public class RoomInfoSubtitleValueConverter : MvxValueConverter<IRoomInfo, String>
    {
        protected override string Convert(IRoomInfo aValue,
            Type aTargetType,
            object aParameter,
            CultureInfo aCulture)
        {
            if (aValue == null || (aValue.Metadata != null && !aValue.Metadata.Enabled))
            {
                return string.Empty;
            }

            var model = Mvx.Resolve<IModel>();
            var tagManager = model.TagManager;
            if (aValue.Metatext != null && aValue.Metatext.Enabled)
            {
                IMediaValue metatextTitle = aValue.Metatext.Metatext[tagManager.Audio.Title];
                if (metatextTitle != null && !string.IsNullOrEmpty(metatextTitle.Value))
                {
                    return metatextTitle.Value;
                }
            }

            if (aValue.Metadata != null)
            {
                IMediaValue mediaArtist = aValue.Metadata.Metadata[tagManager.Audio.Artist];
                return mediaArtist == null ? string.Empty : mediaArtist.Value;
            }

            return string.Empty;
        }
    }
}
