/*
 * Declares the two view models that the footer and fullscreen volume controls open; both add
 * nothing to VolumeViewModelBase.
 */
using MvvmCross.Core.ViewModels;
using CyreTro.Os.App;
using Kazoo.Core.ViewModels.Types;

namespace Kazoo.Core
{
    public class VolumeViewModel : VolumeViewModelBase
    {
        public VolumeViewModel(IModel aModel) : base(aModel)
        {
        }
    }

    public class VolumeFullscreenViewModel : VolumeViewModelBase
    {
        public VolumeFullscreenViewModel(IModel aModel) : base(aModel)
        {
        }
    }
}
