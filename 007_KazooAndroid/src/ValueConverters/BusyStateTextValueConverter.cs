/*
 * Turns a set of busy state flags into one localised status text. The flags are checked in a fixed
 * priority order, and the first flag present picks the text. For example, Removing together with
 * Syncing gives the Removing text. If none of the listed flags is present, the general busy text
 * is used.
 */
using System;
using System.Globalization;
using MvvmCross.Platform.Converters;
using Kazoo.Core;
using MvvmCross.Platform.Droid;
using MvvmCross.Platform;

namespace KazooAndroid.ValueConverters
{
    public class BusyStateTextValueConverter : MvxValueConverter<EBusyState, String>
    {
        protected override string Convert(EBusyState aState, Type targetType, object parameter, CultureInfo culture)
        {
            // Default used when no listed flag is set in aState.
            int str = Resource.String.kBusyStateBusy;

            // The test needs every bit of the flag to be set; the order of the branches that
            // follow sets the priority.
            if ((aState & EBusyState.Removing) == EBusyState.Removing)
            {
                str = Resource.String.kBusyStateRemoving;
            }
            else if ((aState & EBusyState.Syncing) == EBusyState.Syncing)
            {
                str = Resource.String.kBusyStateSyncing;
            }
            else if ((aState & EBusyState.Aborting) == EBusyState.Aborting)
            {
                str = Resource.String.kBusyStateAborting;
            }
            else if ((aState & EBusyState.Exporting) == EBusyState.Exporting)
            {
                str = Resource.String.kBusyStateExporting;
            }
            else if ((aState & EBusyState.Preparing) == EBusyState.Preparing)
            {
                str = Resource.String.kBusyStatePreparing;
            }
            else if ((aState & EBusyState.Restoring) == EBusyState.Restoring)
            {
                str = Resource.String.kBusyStateRestoring;
            }
            else if ((aState & EBusyState.Adding) == EBusyState.Adding)
            {
                str = Resource.String.kBusyStateAdding;
            }
            else if ((aState & EBusyState.Resending) == EBusyState.Resending)
            {
                str = Resource.String.kBusyStateResending;
            }
            else if ((aState & EBusyState.RebuildingDatabase) == EBusyState.RebuildingDatabase)
            {
                str = Resource.String.kBusyStateRebuildingDatabase;
            }
            else if ((aState & EBusyState.Refreshing) == EBusyState.Refreshing)
            {
                str = Resource.String.kBusyStateRefreshing;
            }
            else if ((aState & EBusyState.Downloading) == EBusyState.Downloading)
            {
                str = Resource.String.kBusyStateDownloading;
            }

            // The resource text goes through String.Format with no arguments, so it is read as a
            // format string.
            return String.Format(Mvx.Resolve<IMvxAndroidGlobals>().ApplicationContext.Resources.GetString(str));
        }
    }
}
