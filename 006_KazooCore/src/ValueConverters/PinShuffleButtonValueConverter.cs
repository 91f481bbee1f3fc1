/*
 * Selects one of two image names supplied at construction, according to the inner shuffle
 * indicator. A null preset or a missing shuffle tag counts as off.
 */
using System;
using System.Text;
using System.Globalization;
using CyreTro.Os.App;

namespace Kazoo.Core.ValueConverters
{
    public class PinShuffleButtonValueConverter : MvvmCross.Platform.Converters.MvxValueConverter<IMediaPreset, string>
    {
        private readonly string onImage;
        private readonly string offImage;
        /// <summary>
        /// Created per instance in the constructor. Its object result is cast back to bool.
        /// </summary>
        private readonly PinShuffleIndicatorValueConverter converter;

        public PinShuffleButtonValueConverter(string onImage, string offImage)
        {
            this.onImage = onImage;
            this.offImage = offImage;
            this.converter = new PinShuffleIndicatorValueConverter();
        }

        protected override string Convert(IMediaPreset value, Type targetType, object parameter, CultureInfo culture)
        {
            bool result = (bool)converter.Convert(value, targetType, parameter, culture);
            return (result ? onImage : offImage);
        }
    }
}
