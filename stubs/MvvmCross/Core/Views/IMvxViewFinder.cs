// Stand-in for MvvmCross.Core.Views.IMvxViewFinder (MvvmCross 5).
using System;

namespace MvvmCross.Core.Views
{
    /// <summary>Finds the view type that shows a view model type.</summary>
    public interface IMvxViewFinder
    {
        Type GetViewType(Type aViewModelType);
    }
}
