/*
 * Turns a checked flag into an Android resource URI for a drawable in the app's package: the
 * checked checkbox icon for true, the plain checkbox icon for false.
 */
using System;
using MvvmCross.Platform.Converters;

namespace KazooAndroid
{
	public class CheckedValueConverter : MvxValueConverter<bool, string>
	{
		protected override string Convert(bool aIsChecked, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
            var drawableId = aIsChecked ? "ic_action_checkbox_check" : "ic_action_checkbox";

            return $"android.resource://{"uk.co.peldevio.kazoo2"}/drawable/{drawableId}";
		}
	}
}
