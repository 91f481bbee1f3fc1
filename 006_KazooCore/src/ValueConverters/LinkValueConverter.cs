/*
 * Turns a link term into a command that, when executed, publishes a MessageLink carrying that term
 * through the MvvmCross messenger. The messenger is resolved only at execution time, not during
 * conversion.
 */
using System.Globalization;
using MvvmCross.Core.ViewModels;

namespace Kazoo.Core.ValueConverters
{
    public class LinkValueConverter : MvvmCross.Platform.Converters.MvxValueConverter<string, System.Windows.Input.ICommand>
    {
        protected override System.Windows.Input.ICommand Convert(string aLinkTerm, System.Type targetType, object aParameter, CultureInfo culture)
        {
            return new MvxCommand(() =>
            {
                var msg = MvvmCross.Platform.Mvx.Resolve<MvvmCross.Plugins.Messenger.IMvxMessenger>();
                var linkMessage = new MessageLink(this, aLinkTerm);
                msg.Publish(linkMessage);
            });
        }
    }
}
