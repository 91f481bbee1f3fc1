/*
 * Chooses a pin's display title: the pins title tag when present, otherwise the general title
 * chain of MediaMetadataTitleValueConverter. Null metadata shows "..." directly without consulting
 * the fallback.
 */
using System;
using System.Text;
using System.Globalization;
using CyreTro.Os.App;

namespace Kazoo.Core.ValueConverters
{
    public class PinTitleValueConverter : MvvmCross.Platform.Converters.MvxValueConverter<IMediaMetadata, string>
    {
        private readonly ITagManager tagManager;
        private readonly MediaMetadataTitleValueConverter fallbackValueConverter;


        /// <summary>
        /// Forwards null, so a new TagManager is created.
        /// </summary>
        public PinTitleValueConverter() : this(null)
        {
        }

        /// <summary>
        /// An injected tag manager affects only the pins title lookup. The fallback converter
        /// always builds its own TagManager.
        /// </summary>
        public PinTitleValueConverter(ITagManager tagManager = null)
        {
            this.tagManager = tagManager ?? new TagManager();
            this.fallbackValueConverter = new MediaMetadataTitleValueConverter();
        }

        protected override string Convert(IMediaMetadata value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return "...";
            }

            var metadata = value[tagManager.Pins.Title];
            if (metadata != null)
            {
                return metadata.Value;
            }

            return fallbackValueConverter.Convert(value, targetType, parameter, culture) as string;
        }
    }
}
