/*
 * Asks the tag manager of the IModel resolved from the container whether the datum is a track,
 * resolving the model on each conversion.
 */
using System;
using System.Globalization;
using KazooAndroid;
using Kazoo.Core;
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;
using CyreTro.Os.App;

namespace KazooAndroid.ValueConverters
{
    public class MediaDatumIsTrackValueConverter : MvxValueConverter<IMediaDatum, bool>
    {
        protected override bool Convert(IMediaDatum value, Type targetType, object parameter, CultureInfo culture)
        {
            return Mvx.Resolve<IModel> ().TagManager.IsTrack(value);   
        }
    }
}
