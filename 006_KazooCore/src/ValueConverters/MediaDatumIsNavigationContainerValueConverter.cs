/*
 * Reports whether a media datum can be expanded by delegating to
 * TagManagerExtensions.IsExpandable, using the tag manager of the resolved IModel. Null handling
 * is left to that method.
 */
using System;
using System.Globalization;
using MvvmCross.Platform;
using CyreTro.Os.App;

namespace Kazoo.Core.ValueConverters
{
    public class MediaDatumIsNavigationContainerValueConverter : MvvmCross.Platform.Converters.MvxValueConverter<IMediaDatum, bool>
    {
        protected override bool Convert(IMediaDatum value, Type targetType, object parameter, CultureInfo culture)
        {
            var model = Mvx.Resolve<IModel>();
            return TagManagerExtensions.IsExpandable(model.TagManager, value);
        }
    }
}
