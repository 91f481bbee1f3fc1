// Stand-in for MvvmCross.Core.ViewModels.MvxNavigatingObject (MvvmCross 5).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MvvmCross.Core.Views;
using MvvmCross.Platform;

namespace MvvmCross.Core.ViewModels
{
    /// <summary>Asks the registered IMvxViewDispatcher to show view models.</summary>
    public abstract class MvxNavigatingObject : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// Shows TViewModel; each property of the parameter object (e.g. <c>new { aName = "x" }</c>)
        /// becomes a value for the Init parameter of that name, as invariant text.
        /// </summary>
        protected bool ShowViewModel<TViewModel>(object aParameterValuesObject = null, IMvxBundle aPresentationBundle = null) where TViewModel : IMvxViewModel
        {
            var values = aParameterValuesObject?.GetType().GetProperties()
                .ToDictionary(p => p.Name, p => Convert.ToString(p.GetValue(aParameterValuesObject), CultureInfo.InvariantCulture));
            return ShowViewModel(typeof(TViewModel), values ?? new Dictionary<string, string>(), aPresentationBundle);
        }

        /// <summary>The presentation bundle carries hints for a presenter; none here reads them.</summary>
        protected bool ShowViewModel(Type aViewModelType, IDictionary<string, string> aParameterValues, IMvxBundle aPresentationBundle)
        {
            var request = new MvxViewModelRequest { ViewModelType = aViewModelType, ParameterValues = aParameterValues };
            return Mvx.Resolve<IMvxViewDispatcher>().ShowViewModel(request);
        }
    }
}
