/*
 * Shows the pins screen: a grid of device pins and, when the layout has one, an editable list of
 * pins with a shuffle button on each row. The fragment connects both adapters to the same
 * IPinsViewModel and listens to its property changes from OnCreateView until OnDestroyView. In the
 * edit list, a click becomes either a shuffle toggle or a select or deselect command, depending on
 * which view was clicked. PinEditListItemHolder caches each row's child views and shows artwork or
 * a placeholder depending on whether the row holds a preset.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Kazoo.Core;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Droid.Support.V7.AppCompat.Cirrious;
using MvvmCross.Binding;
using Android.Widget;
using MvvmCross.Platform;
using Android.Support.Design.Widget;
using MvvmCross.Binding.Droid.Views;
using KazooAndroid.Helpers;
using CyreTro.Os.App;
using MvvmCross.Plugins.Messenger;
using Kazoo.Core.Pins.ViewModels;
using Kazoo.Core.Pins;
using System.ComponentModel;
using Android.Animation;
using Android.Views.Animations;
using Android.Widget.Gestures;
using System.Linq;
using static Android.Views.GestureDetector;
using Java.Lang;

namespace KazooAndroid
{
	[Register("uk.co.peldevio.kazoo.PinsView")]
	[MvxFragment(typeof(KazooViewModel), Resource.Id.PinsView, false)]
	public class PinsView : SuspendableFragment
	{
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);

			View view = this.BindingInflate(Resource.Layout.PinsView, null);

			// Kept in a property so OnDestroyView can detach the same handler.
			EditModeButton = view.FindViewById<ToggleButton>(Resource.Id.EditModeButton);
			EditModeButton.Click += EditModeButtonClick;

			var devicePinsGridView = view.FindViewById<MvxGridView>(Resource.Id.devicePinsGridView);
			// The grid shows the bound items but takes its row count from DevicePinCount.
			devicePinsGridView.Adapter = new DevicePinsGridViewAdapter(Activity, BindingContext as IMvxAndroidBindingContext, PinsViewModel);

			EditPinsListView = view.FindViewById<MvxListView>(Resource.Id.editPinsListView);
			// Layouts without editPinsListView skip the edit adapter and its click listener.
			if (EditPinsListView != null)
			{
				var adapter = new PinEditListViewAdapter(Activity, BindingContext as IMvxAndroidBindingContext, PinsViewModel);
				EditPinsListView.Adapter = adapter;
				// The adapter also serves as the click listener so it can turn row clicks into
				// view model commands.
				EditPinsListView.OnItemClickListener = adapter;
			}

			if (PinsViewModel != null)
			{
				PinsViewModel.PropertyChanged += OnPropertyChanged;
			}
			return view;
		}

		public override void OnDestroyView()
		{
			if (PinsViewModel != null)
			{
				// Detaching here stops the view model from calling back into a destroyed view.
				PinsViewModel.PropertyChanged -= OnPropertyChanged;
			}
			if (EditModeButton != null)
			{
				EditModeButton.Click -= EditModeButtonClick;
			}
			base.OnDestroyView();
		}

		public IPinsViewModel PinsViewModel
		{
			get
			{
				// Null when the bound view model does not implement IPinsViewModel; that is why
				// the subscribe and unsubscribe calls check for it.
				return ViewModel as IPinsViewModel;
			}
		}

		void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// A new snapshot replaces the list contents, so stale checked positions are cleared.
			// Layouts without the edit list have nothing to clear.
			if(e.PropertyName == nameof(PinsViewModel.Snapshot))
			{
				EditPinsListView?.ClearChoices();
			}
		}

		ToggleButton EditModeButton { get; set; }
		MvxListView EditPinsListView { get; set; }

        void EditModeButtonClick(object sender, EventArgs e)
        {
			// Sends the opposite of the current EditMode, so each click flips the mode.
			PinsViewModel.CommandSetEditMode.Execute(!PinsViewModel.EditMode);
        }
    }

	public class DevicePinsGridViewAdapter : MvvmCross.Binding.Droid.Views.MvxAdapter
	{
		readonly IPinsViewModel pinsViewModel;

		public DevicePinsGridViewAdapter(Context context, IMvxAndroidBindingContext bindingContext, IPinsViewModel pinsViewModel) : base(context, bindingContext)
		{
			this.pinsViewModel = pinsViewModel;
		}

		/// <summary>
		/// The count comes from the view model rather than from the items source, cast to int.
		/// </summary>
		public override int Count => (int)pinsViewModel.DevicePinCount;
	}

	/// <summary>
	/// List adapter for editing pins: it numbers the rows, shows each row's shuffle state and
	/// handles the row clicks itself.
	/// </summary>
	public class PinEditListViewAdapter : Controls.AlternatingListAdapter, Android.Widget.AdapterView.IOnItemClickListener
	{
		public IPinsViewModel PinsVM { get; private set; }

		public PinEditListViewAdapter(Context context, IMvxAndroidBindingContext bindingContext, IPinsViewModel viewModel) : base(context, bindingContext)
		{
			PinsVM = viewModel;
		}

        public void OnItemClick(AdapterView parent, View view, int position, long id)
        {
			// Clicks on rows whose item is null or not an IMediaPreset are ignored.
			var item = GetRawItem(position) as IMediaPreset;

			if (item == null)
			{
				return;
			}

			// The shuffle button's handler routes its click here through PerformItemClick with the
			// button as the view, so the button's id separates the two cases.
			if (view.Id == Resource.Id.ShuffleButton)
			{
				PerformShuffleToggle(item, position);
				return;
			}

			PerformItemSelection(item, position, parent as AbsListView);
		}

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = base.GetView(position, convertView, parent);

			// When the tag is not a PinEditListItemHolder, holder is null and both blocks below do
			// nothing.
			var holder = view.Tag as PinEditListItemHolder;


			{
				var indexTextView = holder?.IndexTextView;
				if(indexTextView != null)
				{
					// Row numbers restart after the device pins; see PinIndex.
					indexTextView.Text = PinIndex(position);
				}
			}

			{
				var shuffleImageButton = holder?.ShuffleImageButton;
				if (shuffleImageButton != null)
				{
					var allowShuffle = PinsVM.IsShuffleEnabled(holder.MediaPreset);

					// Invisible rather than Gone keeps the button's space, so the rows stay
					// aligned.
					shuffleImageButton.Visibility = allowShuffle ? ViewStates.Visible : ViewStates.Invisible;

					// This uses the same shared converter as PerformShuffleToggle: the icon is
					// black when shuffle is on and grey when it is off.
					var shuffleEnabled = (bool)ShuffleStateConverter.Convert(holder.MediaPreset, typeof(bool), null, null);
					var imageResId = shuffleEnabled ? Resource.Drawable.ic_shuffle_black_24dp : Resource.Drawable.ic_shuffle_grey_24dp;
					shuffleImageButton.SetImageResource(imageResId);

					// if this view hasn't been recycled, then attach a click to the shuffle button
					if (convertView != view)
					{
						shuffleImageButton.Click += (sender, args) =>
						{
							var list = (ListView)parent;
							// The position is looked up at click time because a recycled row may
							// now show another item; a negative result means the button is no
							// longer in the list.
							var rowPosition = list.GetPositionForView(sender as View);
							if (rowPosition < 0)
							{
								return;
							}
							var wasSelected = list.IsItemChecked(rowPosition);
							// The click reaches OnItemClick with the button's id and toggles
							// shuffle. It can also change the row's checked state, so the earlier
							// state is put back.
							list.PerformItemClick(sender as View, rowPosition, 0);
							list.SetItemChecked(rowPosition, wasSelected);
						};
					}
				}
			}

			return view;
		}

		protected override IMvxListItemView CreateBindableView(object dataContext, ViewGroup parent, int templateId)
		{
			return new PinEditListItemHolder(this.Context, this.BindingContext.LayoutInflaterHolder, dataContext, parent, templateId);
		}

		void PerformShuffleToggle(IMediaPreset item, int position)
		{
			var shuffleEnabled = (bool)ShuffleStateConverter.Convert(item, typeof(bool), null, null);
			// The payload carries the new state, which is the opposite of what the converter
			// reports now.
			var payload = new PinShuffleTogglePayload((uint)position, item, !shuffleEnabled);
			if(PinsVM.CommandToggleShuffle.CanExecute(payload))
			{
				PinsVM.CommandToggleShuffle.Execute(payload);
			}
		}

        void PerformItemSelection(IMediaPreset item, int position, AbsListView parent)
        {
			var swapEntry = new PinSwapEntry(position, item);
			// The list has already applied this click to its checked positions, so an unchecked
			// position means the row was just deselected.
			if (!parent.CheckedItemPositions.Get(position))
			{
				if (PinsVM.CommandIndexDeselected.CanExecute(swapEntry))
				{
					PinsVM.CommandIndexDeselected.Execute(swapEntry);
				}
			}
			else
			{
				if (PinsVM.CommandIndexSelected.CanExecute(swapEntry))
				{
					PinsVM.CommandIndexSelected.Execute(swapEntry);
				}
			}
        }

		/// <summary>
		/// Numbers the first DevicePinsMax rows from 1 and starts again at 1 after them. With
		/// DevicePinsMax 6, position 0 shows 1, position 5 shows 6 and position 7 shows 8 - 6 = 2.
		/// The value is clamped to the int range before the cast.
		/// </summary>
		string PinIndex(int position)
		{
			var index = position + 1;
			if(position >= PinsVM.DevicePinsMax)
			{
				index = (int)System.Math.Max(int.MinValue, System.Math.Min(int.MaxValue, index - PinsVM.DevicePinsMax));
			}
			return index.ToString();
		}

		/// <summary>
		/// One converter instance is shared by every adapter.
		/// </summary>
		static Kazoo.Core.ValueConverters.PinShuffleIndicatorValueConverter ShuffleStateConverter { get; } = new Kazoo.Core.ValueConverters.PinShuffleIndicatorValueConverter();
	}

	/// <summary>
	/// Row view that finds its child views on first use and keeps the artwork, placeholder and
	/// unset text in step with whether the row holds a preset.
	/// </summary>
	public class PinEditListItemHolder : MvxListItemView
    {
		Android.Widget.ImageView artworkImageView;
		Android.Widget.TextView indexTextView;
		Android.Widget.ImageView placeholderImageView;
		Android.Widget.ImageButton shuffleImageButton;
		Android.Widget.TextView unsetDescriptionTextView;

		public override object DataContext
		{
			get
			{
				return base.DataContext;
			}
			set
			{
				// Setting the context re-applies visibility, so a recycled row shows the right
				// state for its new item.
				base.DataContext = value;
				UpdateViewState();
			}
		}

		public IMediaPreset MediaPreset
		{
			get
			{
				return DataContext as IMediaPreset;
			}
		}

		public PinEditListItemHolder(Context context, IMvxLayoutInflaterHolder layoutInflaterHolder, object dataContext, ViewGroup parent, int templateId) : base(context, layoutInflaterHolder, dataContext, parent, templateId)
		{
		}

		public Android.Widget.ImageView ArtworkImageView
		{
			get
			{
				if (artworkImageView == null)
				{
					// The first lookup also applies visibility, because the view may be found only
					// after the context was set.
					artworkImageView = Content.FindViewById<Android.Widget.ImageView>(Resource.Id.artwork);
					UpdateViewState();
				}

				return artworkImageView;
			}
		}

		public Android.Widget.TextView IndexTextView
		{
			get
			{
				if (indexTextView == null)
				{
					indexTextView = Content.FindViewById<Android.Widget.TextView>(Resource.Id.indexText);
				}

				return indexTextView;
			}
		}

		public Android.Widget.ImageView PlaceholderImageView
		{
			get
			{
				if (placeholderImageView == null)
				{
					placeholderImageView = Content.FindViewById<Android.Widget.ImageView>(Resource.Id.placeholderImageView);
					UpdateViewState();
				}

				return placeholderImageView;
			}
		}

		public Android.Widget.ImageButton ShuffleImageButton
		{
			get
			{
				if (shuffleImageButton == null)
				{
					shuffleImageButton = Content.FindViewById<Android.Widget.ImageButton>(Resource.Id.ShuffleButton);
				}

				return shuffleImageButton;
			}
		}

		public Android.Widget.TextView UnsetDescriptionTextView
		{
			get
			{
				if (unsetDescriptionTextView == null)
				{
					unsetDescriptionTextView = Content.FindViewById<Android.Widget.TextView>(Resource.Id.unsetDescriptionTextView);
					UpdateViewState();
				}

				return unsetDescriptionTextView;
			}
		}

		void UpdateViewState()
		{
			if (ArtworkImageView != null)
			{
				// With a preset the artwork shows; with a null context the placeholder and the
				// unset description show instead. Invisible keeps each view's space.
				ArtworkImageView.Visibility = DataContext != null ? ViewStates.Visible : ViewStates.Invisible;
			}
			if (PlaceholderImageView != null)
			{
				PlaceholderImageView.Visibility = DataContext == null ? ViewStates.Visible : ViewStates.Invisible;
			}
			if (UnsetDescriptionTextView != null)
			{
				UnsetDescriptionTextView.Visibility = DataContext == null ? ViewStates.Visible : ViewStates.Invisible;
			}
		}
    }
}
