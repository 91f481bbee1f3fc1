using System;
using System.Windows.Input;
using Kazoo.Core.ViewModels.Types;
using MvvmCross.Core.ViewModels;
using ohAutoUpdate;

namespace Kazoo.Core
{
    /// <summary>
    /// The app update prompt: shows the available update and applies it, reporting the download
    /// progress; it closes once the update is applied or has failed.
    /// </summary>
    public class ShowUpdateViewModel : SuspendableMvxViewModel, IModalViewModel
    {
        readonly IModel iModel;

        public ShowUpdateViewModel(IModel aModel)
        {
            iModel = aModel;
        }

        public AutoUpdateInfo Update => iModel.AutoUpdate?.AvailableUpdateDetails;

        public uint Progress { get; private set; }

        public bool Applying { get; private set; }

        public ICommand CommandApply => new MvxCommand(() =>
        {
            Applying = true;
            RaisePropertyChanged(() => Applying);
            iModel.AutoUpdate.ApplyUpdate(Update, progress => iModel.WatchableThread.Schedule(() =>
            {
                Progress = progress;
                RaisePropertyChanged(() => Progress);
            }),
            succeeded => iModel.WatchableThread.Schedule(() => Close(this)));
            iModel.Track("UpdateAction", "Action", "Apply");
        }, () => !Applying && Update != null && iModel.AutoUpdate.CanApplyUpdate(Update));

        public ICommand CommandCancel => new MvxCommand(() => Close(this));
    }
}
