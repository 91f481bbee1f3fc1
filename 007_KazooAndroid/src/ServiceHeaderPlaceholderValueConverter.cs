/*
 * Converts a service host string into an android.resource URI for a placeholder drawable under a
 * fixed package name. Each of five recognised hosts selects its own drawable name, and matching is
 * exact and case-sensitive.
 */
using System;
using System.Globalization;
using MvvmCross.Platform.Converters;
using CyreTro.Os.App;

namespace KazooAndroid
{
    public class ServiceHeaderPlaceholderValueConverter : MvxValueConverter<string, string>
    {
        protected override string Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            string placeholderName = String.Empty;
            if (value == "tidalhifi.com")
            {
                placeholderName = "tidal_placeholder";
            }
            else if (value == "qobuz.com")
            {
                placeholderName = "qobuz_placeholder";
            }
            else if (value == "tunein.com")
            {
                placeholderName = "tunein_placeholder";
            }
            else if (value == "lorvonor.com")
            {
                placeholderName = "lorvonor_placeholder";
            }
            else if (value == "deezer.com")
            {
                placeholderName = "deezer_placeholder";
            }
            else
            {
                // Any host other than the five listed trips the assertion, and the placeholder
                // name is left unset.
                Do.Assert(false);
            }

            return String.Format("android.resource://{0}/drawable/{1}", "uk.co.peldevio.kazoo2", placeholderName);
        }
    }
}
