using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Kazoo.Core.Controllers;
using Kazoo.Core.ViewModels.Types;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Converters;

namespace Kazoo.Tests
{
    /// <summary>
    /// What the view-model tests over the booted core in mocking mode share (home, rooms and
    /// grouping are tested from their screens, in HomeScreenTests): each view model is loaded as
    /// the app loads it (KazooViewModelLoader over the default loader) and resumed as the
    /// presenter does; commands run on the watchable thread.
    /// </summary>
    public class ViewModelTests1
    {
        /// <summary>Loads the view model a request names (e.g. one a command asked the dispatcher to show).</summary>
        public static IMvxViewModel Load(BootedCore aCore, MvxViewModelRequest aRequest)
        {
            IMvxViewModel vm = null;
            aCore.Thread.Execute(() =>
            {
                vm = new KazooViewModelLoader(new MvxDefaultViewModelLoader(), aCore.Model.NavigationController).LoadViewModel(aRequest, null);
                (vm as ISuspendableViewModel)?.Resume();
            });
            return vm;
        }

        public static T Load<T>(BootedCore aCore) where T : IMvxViewModel
        {
            return (T)Load(aCore, new MvxViewModelRequest { ViewModelType = typeof(T), ParameterValues = new Dictionary<string, string>() });
        }

        /// <summary>Runs a command on the watchable thread and gives the last view model request it made.</summary>
        public static MvxViewModelRequest Execute(BootedCore aCore, System.Windows.Input.ICommand aCommand, object aParameter = null)
        {
            aCore.Thread.Execute(() => aCommand.Execute(aParameter));
            lock (aCore.Dispatcher.Requests)
            {
                return aCore.Dispatcher.Requests.LastOrDefault();
            }
        }

        /// <summary>The latest request to show a view model of that type, once there is one.</summary>
        public static MvxViewModelRequest Shown(BootedCore aCore, System.Type aType)
        {
            return aCore.WaitFor(() => { lock (aCore.Dispatcher.Requests) { return aCore.Dispatcher.Requests.LastOrDefault(r => r.ViewModelType == aType); } }, r => r != null);
        }

        /// <summary>What a binding through that value converter shows.</summary>
        public static string Text(IMvxValueConverter aConverter, object aValue)
        {
            return (string)aConverter.Convert(aValue, typeof(string), null, CultureInfo.InvariantCulture);
        }
    }
}
