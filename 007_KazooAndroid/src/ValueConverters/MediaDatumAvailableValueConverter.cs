/*
 * Colours a media item white when it has an audio URI or a non-empty type list, and mid-grey
 * otherwise, so items with neither look dimmed. The tag manager is resolved from the MvvmCross
 * container on each conversion.
 */
using System;
using System.Globalization;
using System.Linq;

using Kazoo.Core.ValueConverters;

using MvvmCross.Plugins.Color;
using MvvmCross.Platform.UI;

using CyreTro.Os.App;

using Mx = MvvmCross.Platform.Mvx;

namespace KazooAndroid.ValueConverters
{
    public class MediaDatumAvailableValueConverter : MvxColorValueConverter<IMediaDatum>
    {
        protected override MvxColor Convert(IMediaDatum value, object aHighLight, CultureInfo culture)
        {
            ITagManager manager = Mx.Resolve<Kazoo.Core.IModel>().TagManager;
            if (value[manager.Audio.Uri] != null || value.Type.Count() != 0)
            {
                return new MvxColor(255, 255, 255);
            }
            else
            {
                return new MvxColor(140, 140, 140);

            }
        }
    }
}
