using System;
using CyreTro.Os.App;
using CyreTro.Os.JalleNex.DeviceAssociation;
using MvvmCross.Core.ViewModels;

namespace CyreTro.Os.JalleNex.CloudAssociation
{
    /// <summary>
    /// One row of the cloud settings' device list: a device, its place in the list and its
    /// association state, kept current while the item lives. A change of state after the first
    /// asks for the account's device list again.
    /// </summary>
    public class CloudAssociationItem : MvxNotifyPropertyChanged, IDisposable
    {
        readonly IAssociatedLocalDevice iDevice;
        readonly IDisposable iStateWatcher;

        public CloudAssociationItem(IAssociatedLocalDevice aDevice, int aIndex, Action aRefresh)
        {
            iDevice = aDevice;
            Index = aIndex;
            iStateWatcher = aDevice.AssociationState.CreateWatcher((state, initial) =>
            {
                State = state;
                RaisePropertyChanged(() => State);
                if (!initial)
                {
                    aRefresh();
                }
            });
        }

        public int Index { get; }
        public string ModelName => iDevice.ModelName;
        public string ProductId => iDevice.ProductId;
        public ECloudAssociationState State { get; private set; }

        public void Dispose()
        {
            iStateWatcher.Dispose();
        }
    }
}
