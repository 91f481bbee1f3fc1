/*
 * Turns an artwork value into an image URI in three steps. An absolute URI passes through
 * unchanged, and null or empty gives the default artwork drawable. Anything else is treated as a
 * drawable name, so "foo" becomes the app's resource URI ending in /drawable/foo.
 */
using System;
using System.Globalization;
using Kazoo.Core;
using MvvmCross.Platform.Converters;

namespace KazooAndroid
{
    public class RoomArtworkValueConverter : MvxValueConverter<string, string>
    {
        protected override string Convert(string aUrl, Type targetType, object parameter, CultureInfo culture)
        {
            if (Uri.TryCreate(aUrl, UriKind.Absolute, out var uri))
            {
                return aUrl;
            }

            if (string.IsNullOrEmpty(aUrl))
            {
                return $"android.resource://uk.co.peldevio.kazoo2/drawable/artwork_default";
            }

            return $"android.resource://{"uk.co.peldevio.kazoo2"}/drawable/{aUrl}";
        }
    }
}
