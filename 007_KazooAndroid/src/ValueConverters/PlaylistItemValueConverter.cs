/*
 * Picks a row background colour for a playlist item. When the converter parameter is true, the
 * highlight colour is used. Otherwise the colour alternates by group index parity: index 0 gets
 * alternate_row_odd and index 1 gets alternate_row_even. A negative odd index also gets the even
 * colour, since -1 % 2 is -1.
 */
using System;
using System.Globalization;
using Android.Support.V4.Content;
using Kazoo.Core.ValueConverters;
using MvvmCross.Platform;
using MvvmCross.Platform.Droid;
using MvvmCross.Plugins.Color;

namespace KazooAndroid.ValueConverters
{
    public class PlaylistItemValueConverter : MvxColorValueConverter<int>
    {
        protected override MvvmCross.Platform.UI.MvxColor Convert(int aGroupIndex, object aHighLight, CultureInfo culture)
        {
            var applicationContext = Mvx.Resolve<IMvxAndroidGlobals>().ApplicationContext;
            // The converter parameter must be a boxed bool, because this cast has no check before
            // it.
            if ((bool)aHighLight)
            {
                //return an highlighted color
                return new MvvmCross.Platform.UI.MvxColor(ContextCompat.GetColor(applicationContext, Resource.Color.ocean_700));
            }
            else
            {
                //return an alternating colour for current playlist list items
                return aGroupIndex % 2 == 0 ? new MvvmCross.Platform.UI.MvxColor(ContextCompat.GetColor(applicationContext, Resource.Color.alternate_row_odd)) : new MvvmCross.Platform.UI.MvxColor(ContextCompat.GetColor(applicationContext, Resource.Color.alternate_row_even));
            }
        }
    }
}
