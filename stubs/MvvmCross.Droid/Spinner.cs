// Stand-in for MvvmCross.Binding.Droid.Views.MvxSpinner and MvvmCross.Binding.Droid.Target's
// MvxSpinnerSelectedItemBinding (MvvmCross 5): a spinner of an ItemsSource shown through item templates,
// whose chosen item binds both ways.
using System;
using System.Collections;
using Android.Content;
using Android.Util;
using Android.Widget;
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Platform.Platform;

namespace MvvmCross.Binding.Droid.Views
{
    /// <summary>A spinner of an MvxAdapter's items, through MvxItemTemplate (and MvxDropDownItemTemplate in the open list).</summary>
    public class MvxSpinner : Spinner
    {
        public MvxSpinner(Context aContext, IAttributeSet aAttrs) : this(aContext, aAttrs, new MvxAdapter(aContext))
        {
        }

        public MvxSpinner(Context aContext, IAttributeSet aAttrs, IMvxAdapter aAdapter) : base(aContext, aAttrs)
        {
            aAdapter.ItemTemplateId = MvxAttributeHelpers.ReadListItemTemplateId(aContext, aAttrs);
            aAdapter.DropDownItemTemplateId = MvxAttributeHelpers.ReadDropDownListItemTemplateId(aContext, aAttrs);
            Adapter = aAdapter;
        }

        public new IMvxAdapter Adapter
        {
            get => base.Adapter as IMvxAdapter;
            set => base.Adapter = value;
        }

        [MvxSetToNullAfterBinding]
        public IEnumerable ItemsSource
        {
            get => Adapter.ItemsSource;
            set => Adapter.ItemsSource = value;
        }
    }
}

namespace MvvmCross.Binding.Droid.Target
{
    /// <summary>
    /// A spinner's SelectedItem (two-way by default): a value from the source chooses the item's position;
    /// a newly chosen item goes back to the source.
    /// </summary>
    public class MvxSpinnerSelectedItemBinding : MvxAndroidTargetBinding
    {
        private object iCurrentValue;

        public MvxSpinnerSelectedItemBinding(MvxSpinner aSpinner) : base(aSpinner)
        {
        }

        public override Type TargetType => typeof(object);
        public override MvxBindingMode DefaultMode => MvxBindingMode.TwoWay;

        protected override void SetValueImpl(object aTarget, object aValue)
        {
            if (aValue == null || aValue.Equals(iCurrentValue))
            {
                return;
            }
            var spinner = (MvxSpinner)aTarget;
            var position = spinner.Adapter.GetPosition(aValue);
            if (position < 0)
            {
                MvxBindingTrace.Trace(MvxTraceLevel.Warning, "Value not found for spinner {0}", aValue);
                return;
            }
            iCurrentValue = aValue;
            spinner.SetSelection(position);
        }

        public override void SubscribeToEvents() => ((MvxSpinner)Target).ItemSelected += ItemSelected;

        private void ItemSelected(object aSender, AdapterView.ItemSelectedEventArgs aArgs)
        {
            var value = ((MvxSpinner)Target).Adapter.GetRawItem(aArgs.Position);
            if (!Equals(value, iCurrentValue))
            {
                iCurrentValue = value;
                FireValueChanged(value);
            }
        }

        protected override void Dispose(bool aIsDisposing)
        {
            if (Target is MvxSpinner spinner)
            {
                spinner.ItemSelected -= ItemSelected;
            }
        }
    }
}
