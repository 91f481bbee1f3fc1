// Stand-in for MvvmCross.Platform.Converters.MvxValueConverter (MvvmCross 5).
using System;
using System.Globalization;

namespace MvvmCross.Platform.Converters
{
    /// <summary>A value converter for bindings, on untyped values.</summary>
    public abstract class MvxValueConverter : IMvxValueConverter
    {
        public virtual object Convert(object aValue, Type aTargetType, object aParameter, CultureInfo aCulture)
        {
            return aValue;
        }

        public virtual object ConvertBack(object aValue, Type aTargetType, object aParameter, CultureInfo aCulture)
        {
            return aValue;
        }
    }
}
