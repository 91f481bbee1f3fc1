// Stand-in for MvvmCross.Core.ViewModels.MvxBundle (MvvmCross 5).
using System.Collections.Generic;

namespace MvvmCross.Core.ViewModels
{
    public class MvxBundle : IMvxBundle
    {
        public MvxBundle(IDictionary<string, string> aData = null)
        {
            Data = aData ?? new Dictionary<string, string>();
        }

        public IDictionary<string, string> Data { get; private set; }
    }
}
