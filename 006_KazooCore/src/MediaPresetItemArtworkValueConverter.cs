/*
 * Converts a preset item to its artwork value, trying the audio artwork tag and then the container
 * artwork tag; returns null for a null item or when neither tag is present.
 */
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;

using CyreTro.Os.App;

using System;
using System.Globalization;

namespace Kazoo.Core
{
    public class MediaPresetItemArtworkValueConverter : MvxValueConverter<IMediaPresetItem, string>
    {
        protected override string Convert(IMediaPresetItem value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // The model is resolved from the MvvmCross container on each conversion.
            IModel model = Mvx.Resolve<IModel>();
            ITagManager tagManager = model.TagManager;
            IMediaValue v = value.Metadata[tagManager.Audio.Artwork] ??
                value.Metadata[tagManager.Container.Artwork];
            return v == null ? null : v.Value;
        }
    }
}
