// Stand-in for MvvmCross.Core.ViewModels.IMvxBundle (MvvmCross 5).
using System.Collections.Generic;

namespace MvvmCross.Core.ViewModels
{
    /// <summary>Named string values handed to a view model (its Init parameters, or saved state).</summary>
    public interface IMvxBundle
    {
        IDictionary<string, string> Data { get; }
    }
}
