/*
 * Returns the album tag of info metadata. It gives empty text when the metadata or its tag set is
 * null, or when no album entry exists. Unlike its siblings, it checks Metadata for null rather
 * than the Enabled flag.
 */
using System;
using System.Globalization;
using MvvmCross.Platform;
using CyreTro.Os.App;

namespace Kazoo.Core.ValueConverters
{
    public class InfoMetadataSubtitle2ValueConverter : MvvmCross.Platform.Converters.MvxValueConverter<IInfoMetadata, string>
    {
        protected override string Convert(IInfoMetadata value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value.Metadata == null)
            {
                return string.Empty;
            }

            var model = Mvx.Resolve<IModel>();
            var tagManager = model.TagManager;

            var album = value.Metadata[tagManager.Audio.Album];

            return album == null ? string.Empty : album.Value;
        }
    }
}
