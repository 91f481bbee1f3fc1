/*
 * MvvmCross binding converters that fall back to the binding parameter, either on a false flag or
 * on a value that is null or empty.
 */
using System;
using System.Globalization;

using MvvmCross.Platform.Converters;

namespace Kazoo.Core
{
    public class ClearStringValueConverter : MvxValueConverter<bool, string>
    {
        protected override string Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            return value ? string.Empty : parameter.ToString();
        }
    }

    public class NullableValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value counts as empty when its ToString returns empty text.
            if (string.IsNullOrEmpty(value?.ToString()))
            {
                return parameter;
            }
            return value;
        }
    }
}
