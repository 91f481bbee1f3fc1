// Stand-in for MvvmCross.Platform.Converters.MvxValueConverter<TFrom, TTo> (MvvmCross 5).
using System;
using System.Globalization;

namespace MvvmCross.Platform.Converters
{
    /// <summary>
    /// A value converter for bindings from TFrom to TTo: the public untyped Convert hands the value to the
    /// typed one (a value of another type, or null, arrives as default(TFrom)).
    /// </summary>
    public abstract class MvxValueConverter<TFrom, TTo> : IMvxValueConverter
    {
        public object Convert(object aValue, Type aTargetType, object aParameter, CultureInfo aCulture)
        {
            return Convert(aValue is TFrom from ? from : default(TFrom), aTargetType, aParameter, aCulture);
        }

        /// <summary>Two-way bindings through these converters pass the value back unchanged.</summary>
        public virtual object ConvertBack(object aValue, Type aTargetType, object aParameter, CultureInfo aCulture)
        {
            return aValue;
        }

        protected abstract TTo Convert(TFrom aValue, Type aTargetType, object aParameter, CultureInfo aCulture);
    }
}
