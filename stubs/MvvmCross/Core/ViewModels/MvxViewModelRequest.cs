// Stand-in for MvvmCross.Core.ViewModels.MvxViewModelRequest (MvvmCross 5).
using System;
using System.Collections.Generic;

namespace MvvmCross.Core.ViewModels
{
    /// <summary>A request to show a view model: its type and the values for its Init parameters.</summary>
    public class MvxViewModelRequest
    {
        public Type ViewModelType { get; set; }
        public IDictionary<string, string> ParameterValues { get; set; }
    }
}
