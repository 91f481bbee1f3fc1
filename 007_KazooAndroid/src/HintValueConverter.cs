/*
 * Picks a hint image URI for a media item by asking the model's tag manager which service the item
 * belongs to. The checks run in a fixed order and the first match wins, so an item matching two
 * tests gets the earlier image. When nothing matches, it returns null.
 */
using MvvmCross.Platform.Converters;
using System;
using System.Globalization;
using Kazoo.Core;
using MvvmCross.Platform;
using CyreTro.Os.App;

namespace KazooAndroid
{
    public class HintValueConverter : MvxValueConverter<IMediaMetadata, string>
    {
        protected override string Convert(IMediaMetadata value, Type targetType, object parameter, CultureInfo culture)
        {
            // The model is resolved from the MvvmCross container on every conversion.
            ITagManager tagManager = Mvx.Resolve<IModel>().TagManager;

            if (tagManager.IsTidal(value))
            {
                return "android.resource://uk.co.peldevio.kazoo2/drawable/hint_tidal";
            }
            if (tagManager.IsDeezer(value))
            {
                return "android.resource://uk.co.peldevio.kazoo2/drawable/hint_deezer";
            }
            if (tagManager.IsQobuz(value))
            {
                return "android.resource://uk.co.peldevio.kazoo2/drawable/hint_qobuz";
            }
            if (tagManager.IsTuneIn(value))
            {
                return "android.resource://uk.co.peldevio.kazoo2/drawable/hint_tunein";
            }
            if (tagManager.IsLorvoNor(value))
            {
                return "android.resource://uk.co.peldevio.kazoo2/drawable/hint_lorvonor";
            }
            return null;
        }
    }
}
