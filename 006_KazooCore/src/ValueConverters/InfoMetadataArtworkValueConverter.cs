/*
 * Returns the artwork tag value from enabled info metadata. It returns null when the metadata is
 * missing, disabled or has no artwork entry. The tag key comes from the TagManager of the IModel
 * resolved from the MvvmCross container on each call.
 */
using System;
using System.Globalization;
using MvvmCross.Platform;
using CyreTro.Os.App;

namespace Kazoo.Core.ValueConverters
{
    public class InfoMetadataArtworkValueConverter : MvvmCross.Platform.Converters.MvxValueConverter<IInfoMetadata, string>
    {
        protected override string Convert(IInfoMetadata value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || !value.Enabled)
            {
                return null;
            }

            var model = Mvx.Resolve<IModel>();
            var tagManager = model.TagManager;

            var artworkValue = value.Metadata[tagManager.Audio.Artwork];
            
            return artworkValue == null ? null : artworkValue.Value;
        }
    }
}
