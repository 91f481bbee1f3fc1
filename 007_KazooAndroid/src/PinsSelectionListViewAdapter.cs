/*
 * List adapter with alternating rows for choosing a pin slot. It creates a PinsListItemHolder for
 * each row with the ids of its artwork, placeholder and index views. It also writes a 1-based
 * number into each row. Rows below the view model's DevicePinCount are counted from 1, and the
 * rows after them start again at 1.
 */
using Android.Content;
using Android.Widget;
using Android.Views;
using KazooAndroid.Controls;
using KazooAndroid.Bindings.Pins;
using Kazoo.Core.Common.ViewModels.Actions;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;

namespace KazooAndroid
{
    public class PinsSelectionListViewAdapter : AlternatingListAdapter
    {
        readonly IPinsSelectionViewModel pinsSelectionViewModel;

        public PinsSelectionListViewAdapter(Context context, IMvxAndroidBindingContext bindingContext, IPinsSelectionViewModel pinsSelectionViewModel)
            : base(context, bindingContext)
        {
            this.pinsSelectionViewModel = pinsSelectionViewModel;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = base.GetView(position, convertView, parent);

            var pinIndex = view.FindViewById<TextView>(Resource.Id.pinIndexTextView);
            // Set on every GetView call, including for recycled convertView rows, so a reused row
            // never keeps an old number.
            pinIndex.Text = PinIndex(position);

            return view;
        }

        /// <summary>
        /// With DevicePinCount 3, positions 0, 1 and 2 give "1", "2" and "3", then position 3 gives
        /// "1" and position 4 gives "2".
        /// </summary>
        string PinIndex(int position)
        {
            return (position < pinsSelectionViewModel.DevicePinCount
                ? position + 1
                : position - pinsSelectionViewModel.DevicePinCount + 1).ToString();
        }

        /// <summary>
        /// The object initializer runs after the base constructor, so each id setter can find its
        /// view in Content straight away.
        /// </summary>
        protected override IMvxListItemView CreateBindableView(object dataContext, ViewGroup parent, int templateId)
        {
            var pinsItemListItemHolder =
                    new PinsListItemHolder(
                        Context,
                        BindingContext.LayoutInflaterHolder,
                        dataContext,
                        parent,
                        templateId)
                    {
                        ArtworkImageViewId = Resource.Id.pinImageView,
                        PlaceholderImageViewId = Resource.Id.pinPlaceholderImageView,
                        PlaceholderTextViewId = Resource.Id.pinPlaceholderTextView,
                        IndexTextViewId = Resource.Id.pinIndexTextView
                    };

            return pinsItemListItemHolder;
        }
    }
}
