/*
 * A null room gives the syncing text and any room gives the "no drawer items" text, both read from
 * the application's resources.
 */
using System;
using System.Globalization;
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;
using MvvmCross.Platform.Droid;
using CyreTro.Os.App;

namespace KazooAndroid.ValueConverters
{
    public class NoDrawerItemsAvailableValueConverter : MvxValueConverter<IStandardRoom, String>
    {
        protected override string Convert(IStandardRoom value, Type targetType, object parameter, CultureInfo culture)
        {
            int textId = Resource.String.kBusyStateSyncing;
            if (value != null)
            {
                textId = Resource.String.kBusyStateNoDrawerItemsAvailable;
            }
            return String.Format(Mvx.Resolve<IMvxAndroidGlobals>().ApplicationContext.Resources.GetString(textId));
        }

    }

}
