/*
 * Negates the shared shuffle indicator's answer, so a null preset or a missing shuffle tag yields
 * true here.
 */
using System;
using System.Text;
using System.Globalization;
using CyreTro.Os.App;

namespace Kazoo.Core.ValueConverters
{
    public class InvertedPinShuffleIndicatorValueConverter : MvvmCross.Platform.Converters.MvxValueConverter<IMediaPreset, bool>
    {
        /// <summary>
        /// One static instance serves every inverted converter. Its object-typed public Convert is
        /// called, hence the bool cast.
        /// </summary>
        static readonly PinShuffleIndicatorValueConverter converter = new PinShuffleIndicatorValueConverter();

        protected override bool Convert(IMediaPreset value, Type targetType, object parameter, CultureInfo culture)
        {
            bool result = (bool)converter.Convert(value, targetType, parameter, culture);
            return !result;
        }
    }
}
