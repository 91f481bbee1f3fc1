/*
 * Dialog fragment for choosing a pin. It inflates the bound layout and puts it in an alert dialog.
 * It connects the pin list to a PinsSelectionListViewAdapter and a PinsSelectionOnClickListener
 * that share the same view model. A shuffle toggle button, which starts with the grey icon, flips
 * ShufflePinItem on each click and swaps the icon to match. A small listener class forwards each
 * layout change to a callback.
 */
using Android.App;
using Android.OS;
using Android.Content;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using Kazoo.Core;
using Kazoo.Core.Common.ViewModels.Actions;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Binding.Droid.BindingContext;
using KazooAndroid.Controls;
using Java.Lang;

namespace KazooAndroid
{
    [Register("uk.co.peldevio.kazoo.PinsSelectionView")]
    [MvxFragment(typeof(KazooViewModel), 0)]
    public class PinsSelectionView : SuspendableDialogFragment
    {
        Dialog dialog;
        View view;

        protected override Dialog CreateDialogView(Bundle savedInstanceState)
        {
            view = this.BindingInflate(Resource.Layout.layout_linnpinsselection, null);

            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
            builder.SetTitle(Resource.String.select_pin);
            builder.SetView(view);

            var pinsListView = view.FindViewById<MvvmCross.Binding.Droid.Views.MvxListView>(Resource.Id.pinsSelectionListView);

            // The binding context is cast with as; the adapter gets null if the context is not an
            // Android binding context.
            var pinsAdapter = new PinsSelectionListViewAdapter(Activity, BindingContext as MvvmCross.Binding.Droid.BindingContext.IMvxAndroidBindingContext, PinsSelectionViewModel);

            pinsListView.Adapter = pinsAdapter;

            pinsListView.OnItemClickListener = new PinsSelectionOnClickListener(PinsSelectionViewModel, pinsAdapter);

            dialog = builder.Create();

            // shuffle buton
            var shuffleButton = view.FindViewById<ImageButton>(Resource.Id.shuffleToggleButton);
            // Invisible, not Gone, so the button keeps its space when shuffle is not offered.
            shuffleButton.Visibility = PinsSelectionViewModel.CanShufflePinItem ? ViewStates.Visible : ViewStates.Invisible;

            // The icon starts grey whatever ShufflePinItem holds; only a click sets the icon from
            // the view model value.
            shuffleButton.SetImageResource(Resource.Drawable.shuffle_grey_x20);

            shuffleButton.SetOnClickListener(new PinsSelectionShuffleToggleClickListener(PinsSelectionViewModel));

            return dialog;

        }

        /// <summary>
        /// Null when the bound view model does not implement IPinsSelectionViewModel.
        /// </summary>
        public IPinsSelectionViewModel PinsSelectionViewModel
        {
            get
            {
                return ViewModel as IPinsSelectionViewModel;
            }
        }

    }

    public class PinsSelectionShuffleToggleClickListener : Object, View.IOnClickListener
    {

        private IPinsSelectionViewModel viewModel;

        public PinsSelectionShuffleToggleClickListener(IPinsSelectionViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public void OnClick(View v)
        {
            var shufflePinItem = !viewModel.ShufflePinItem;
            var button = v as ImageButton;
            // If the clicked view is not an ImageButton, neither the view model nor the icon
            // changes.
            if (button != null)
            {
                viewModel.ShufflePinItem = shufflePinItem;

                button.SetImageResource(shufflePinItem ? Resource.Drawable.shuffle_x20 : Resource.Drawable.shuffle_grey_x20);
            }
        }
    }

    public class PinsSelectionLayoutChangeListener : Object, View.IOnLayoutChangeListener
    {
        readonly System.Action callback;

        public PinsSelectionLayoutChangeListener(System.Action callback)
        {
            this.callback = callback;
        }

        /// <summary>
        /// The callback runs on every layout change; the old and new bounds are ignored.
        /// </summary>
        public void OnLayoutChange(View v, int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
        {
            callback();
        }
    }
}
