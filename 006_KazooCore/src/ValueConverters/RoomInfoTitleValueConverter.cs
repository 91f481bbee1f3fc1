/*
 * Chooses a room's title line: the metadata title when present, otherwise the name of an enabled
 * channel, otherwise an empty string. No room, or metadata that is missing or disabled, gives an
 * empty string straight away.
 */
using System;
using System.Globalization;

using MvvmCross.Platform;
using MvvmCross.Platform.Converters;

using CyreTro.Os.App;


namespace Kazoo.Core.ValueConverters
{
    public class RoomInfoTitleValueConverter : MvxValueConverter<IRoomInfo, String>
    {
        protected override string Convert(IRoomInfo aRoomInfo,
            Type aTargetType,
            object aParameter,
            CultureInfo aCulture)
        {
            if (aRoomInfo == null || aRoomInfo.Metadata == null || !aRoomInfo.Metadata.Enabled)
            {
                return string.Empty;
            }

            var model = Mvx.Resolve<IModel>();
            var tagManager = model.TagManager;
            var value = aRoomInfo.Metadata.Metadata[tagManager.Audio.Title];
            if (value == null)
            {
                if (aRoomInfo.Channel?.Enabled == true)
                {
                    return aRoomInfo.Channel.Name;
                }
            }
            else
            {
                return value.Value;
            }

            return string.Empty;
        }
    }
}
