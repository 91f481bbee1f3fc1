/*
 * Reports whether a preset's shuffle pin tag is set by parsing the tag text with bool.Parse. A
 * null preset or an absent tag gives false. One static tag manager supplies the key for all
 * instances.
 */
using System;
using System.Globalization;
using CyreTro.Os.App;

namespace Kazoo.Core.ValueConverters
{
    public class PinShuffleIndicatorValueConverter : MvvmCross.Platform.Converters.MvxValueConverter<IMediaPreset, bool>
    {
        static readonly ITagManager tagManager = new TagManager();

        protected override bool Convert(IMediaPreset value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value == null)
            {
                return false;
            }

            IMediaValue shuffle = value[tagManager.Pins.Shuffle];
            if(shuffle == null)
            {
                return false;
            }
                
            return bool.Parse(value[tagManager.Pins.Shuffle].Value);
        }
    }
}
