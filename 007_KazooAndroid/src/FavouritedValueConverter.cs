/*
 * Turns a favourited flag into an Android resource URI for a drawable in the app's package: the
 * starred icon for true, the plain star icon for false.
 */
using System;
using MvvmCross.Platform.Converters;

namespace KazooAndroid
{
	public class FavouritedValueConverter : MvxValueConverter<bool, string>
	{
		protected override string Convert(bool aIsFavourited, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
            var drawableId = aIsFavourited ? "ic_action_starred" : "ic_action_star";

		    return $"android.resource://{"uk.co.peldevio.kazoo2"}/drawable/{drawableId}";
		}
	}
}
