/*
 * Adapts an IMediaEndpointViewModel into an MvvmCross view model by forwarding each member to the
 * wrapped instance. It re-raises the wrapped instance's PropertyChanged events as its own, so
 * bindings to the wrapper follow the inner model.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Kazoo.Core;


using MvvmCross.Core.ViewModels;
using CyreTro.Os.App;
using Kazoo.Core.ViewModels.Types;

namespace KazooAndroid
{
	public class WrappedMediaEndpointViewModel : MvxViewModel, IWrappedMediaEndpointViewModel
	{
		public WrappedMediaEndpointViewModel(IMediaEndpointViewModel aModel)
		{
			ViewModel = aModel;
			// The subscription stays on the constructor's model; assigning ViewModel later neither
			// moves it nor removes it.
			aModel.PropertyChanged += (s, e) =>
			{
				RaisePropertyChanged(e);
			};
		}
		public IMediaEndpointViewModel ViewModel { get; set; }
		/// <summary>
		/// The new keyword only hides the base lifecycle methods; calls made through an
		/// MvxViewModel reference run the base versions, not these forwards.
		/// </summary>
		public new void Init(IMvxBundle parameters)  { ViewModel.Init(parameters); }
		public new void ReloadState(IMvxBundle state) { ViewModel.ReloadState(state); }
		public new void Start() { ViewModel.Start(); }
		public new void SaveState(IMvxBundle state) { ViewModel.SaveState(state); }
		public ICommand CommandRetry => ViewModel.CommandRetry;
		public ICommand CommandSet => ViewModel.CommandSet;
		public IVirtualSnapshot<IMediaDatum> Snapshot => ViewModel.Snapshot;
		public bool Loading => ViewModel.Loading;
		public bool IsEmpty => ViewModel.IsEmpty;
		public bool HasIndexList => ViewModel.HasIndexList;
		public IEnumerable<uint> IndexList => ViewModel.IndexList;

		public void Suspend()
		{
			ViewModel.Suspend();
		}

		public void Resume()
		{
			ViewModel.Resume();
		}

		public bool IsSuspended => ViewModel.IsSuspended;

		public bool HasError => ViewModel.HasError;
	}
}
