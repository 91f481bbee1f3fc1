/*
 * Wraps an item in a command that, when run, publishes a MessageMore for it with this converter as
 * sender. The messenger is resolved when the command runs, not when it is converted.
 */
using System;
using System.Globalization;
using System.Windows.Input;
using Kazoo.Core;
using Kazoo.Core.ValueConverters;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Converters;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;

namespace KazooAndroid.ValueConverters
{
    public class MoreValueConverter : MvxValueConverter<MediaDatumWithParent, ICommand>
    {
        protected override ICommand Convert(MediaDatumWithParent aMediaDatumWithParent, Type targetType, object aParameter, CultureInfo culture)
        {
            return new MvxCommand(() => Mvx.Resolve<IMvxMessenger>().Publish(new MessageMore(this, aMediaDatumWithParent)));
        }
    }
}
