/*
 * Shows a grouped room item as the name of the room it wraps.
 */
using System;
using System.Globalization;

using MvvmCross.Platform.Converters;

namespace Kazoo.Core.ValueConverters
{
    public class RoomItemNameValueConverter : MvxValueConverter<RoomItemInGroup, String>
    {
        protected override string Convert(RoomItemInGroup aValue,
            Type aTargetType,
            object aParameter,
            CultureInfo aCulture)
        {
            return aValue.Room.Name;
        }
    }
}
