// Stand-in for MvvmCross.Platform.Converters.IMvxValueConverter (MvvmCross 5).
using System;
using System.Globalization;

namespace MvvmCross.Platform.Converters
{
    /// <summary>Converts a bound value for the view, and back for two-way bindings.</summary>
    public interface IMvxValueConverter
    {
        object Convert(object aValue, Type aTargetType, object aParameter, CultureInfo aCulture);
        object ConvertBack(object aValue, Type aTargetType, object aParameter, CultureInfo aCulture);
    }
}
