/*
 * Gives the display name for a volume control: the localized MasterVolume string for the master
 * entry, otherwise the room's own name. The string is read through the application context
 * resolved from MvvmCross.
 */
using System;
using Kazoo.Core;
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;
using MvvmCross.Platform.Droid;

namespace KazooAndroid
{
	public class RoomVolumeNameValueConverter : MvxValueConverter<RoomVolumeName, string>
	{
		protected override string Convert(RoomVolumeName aRoomVolumeName, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (aRoomVolumeName.IsMaster)
			{
				return Mvx.Resolve<IMvxAndroidGlobals>().ApplicationContext.Resources.GetString(Resource.String.MasterVolume);
			}
            return aRoomVolumeName.Name;
        }
	}
}
