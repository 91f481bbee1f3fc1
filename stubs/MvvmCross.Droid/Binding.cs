// Stand-in for MvvmCross.Binding.Droid (MvvmCross 5): the Android binding context and BindingInflate,
// which builds a layout and binds each view's MvxBind attribute to the data context; the Android target
// bindings (text and checks both ways, clicks to commands, visibility, colours, a spinner's item) and the
// binding builder.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Bindings;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Binding.Droid.Target;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.UI;

namespace MvvmCross.Binding.Droid.BindingContext
{
    /// <summary>A binding context that can inflate layouts whose views bind to it.</summary>
    public interface IMvxAndroidBindingContext : IMvxBindingContext, IMvxLayoutInflaterHolder
    {
        IMvxLayoutInflaterHolder LayoutInflaterHolder { get; set; }
        View BindingInflate(int aResourceId, ViewGroup aViewGroup);
        View BindingInflate(int aResourceId, ViewGroup aViewGroup, bool aAttachToRoot);
    }

    /// <summary>
    /// Inflates layouts and binds each view's MvxBind attribute ("Text Name; Click Save, Converter=X") to
    /// this context's data context.
    /// </summary>
    public class MvxAndroidBindingContext : MvxBindingContext, IMvxAndroidBindingContext
    {
        private readonly Context iContext;

        public MvxAndroidBindingContext(Context aContext, IMvxLayoutInflaterHolder aLayoutInflaterHolder, object aSource = null) : base(aSource)
        {
            iContext = aContext;
            LayoutInflaterHolder = aLayoutInflaterHolder;
        }

        public IMvxLayoutInflaterHolder LayoutInflaterHolder { get; set; }
        public LayoutInflater LayoutInflater => LayoutInflaterHolder?.LayoutInflater ?? Android.Views.LayoutInflater.From(iContext);

        public View BindingInflate(int aResourceId, ViewGroup aViewGroup) => BindingInflate(aResourceId, aViewGroup, aViewGroup != null);

        public View BindingInflate(int aResourceId, ViewGroup aViewGroup, bool aAttachToRoot)
        {
            var inflater = new LayoutInflater(LayoutInflater.Context) { ViewCreated = (view, attrs) => Bind(view, attrs) };
            MvxAndroidBindingContextHelpers.Push(this);
            try
            {
                return inflater.Inflate(aResourceId, aViewGroup, aAttachToRoot);
            }
            finally
            {
                MvxAndroidBindingContextHelpers.Pop();
            }
        }

        private void Bind(View aView, IAttributeSet aAttrs)
        {
            var text = aAttrs.GetAttributeValue(null, "MvxBind");
            if (!string.IsNullOrEmpty(text))
            {
                foreach (var description in MvxBindingDescription.Parse(text))
                {
                    RegisterBinding(aView, new MvxFullBinding(aView, description));
                }
            }
        }
    }

    /// <summary>The binding context of the layout being inflated, for views built inside it.</summary>
    public static class MvxAndroidBindingContextHelpers
    {
        [ThreadStatic] private static Stack<IMvxAndroidBindingContext> iStack;

        public static IMvxAndroidBindingContext Current() => iStack?.Count > 0 ? iStack.Peek() : null;
        internal static void Push(IMvxAndroidBindingContext aContext) => (iStack ?? (iStack = new Stack<IMvxAndroidBindingContext>())).Push(aContext);
        internal static void Pop() => iStack.Pop();
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static View BindingInflate(this IMvxBindingContextOwner aOwner, int aResourceId, ViewGroup aViewGroup) =>
            ((IMvxAndroidBindingContext)aOwner.BindingContext).BindingInflate(aResourceId, aViewGroup);

        public static View BindingInflate(this IMvxBindingContextOwner aOwner, int aResourceId, ViewGroup aViewGroup, bool aAttachToRoot) =>
            ((IMvxAndroidBindingContext)aOwner.BindingContext).BindingInflate(aResourceId, aViewGroup, aAttachToRoot);
    }
}

namespace MvvmCross.Binding.Droid.ResourceHelpers
{
    /// <summary>The ids of MvvmCross's own layout attributes.</summary>
    public interface IMvxAndroidBindingResource
    {
        int[] ImageViewStylableGroupId { get; }
        int SourceBindId { get; }
    }

    /// <summary>
    /// Both ids are fixed values in this stub, unlike MvvmCross, which reads them by reflection
    /// from the app's generated Resource class.
    /// </summary>
    public class MvxAndroidBindingResource : MvxSingleton<IMvxAndroidBindingResource>, IMvxAndroidBindingResource
    {
        public int[] ImageViewStylableGroupId { get; } = { 0x7f010100 };
        public int SourceBindId => 0x7f010100;
    }
}

namespace MvvmCross.Binding.Droid.Target
{
    /// <summary>A target binding on an Android view.</summary>
    public abstract class MvxAndroidTargetBinding : MvxConvertingTargetBinding
    {
        protected MvxAndroidTargetBinding(object aTarget) : base(aTarget)
        {
        }

        protected override object MakeSafeValue(object aValue)
        {
            if (aValue is MvxVisibility visibility && TargetType == typeof(ViewStates))
            {
                return visibility == MvxVisibility.Visible ? ViewStates.Visible : visibility == MvxVisibility.Hidden ? ViewStates.Invisible : ViewStates.Gone;
            }
            if (aValue is MvxColor color && TargetType == typeof(Android.Graphics.Color))
            {
                return new Android.Graphics.Color(color.ARGB);
            }
            return base.MakeSafeValue(aValue);
        }
    }

    /// <summary>A view property set through a setter, and (two-way) read back when the view's event says it changed.</summary>
    public class MvxAndroidViewBinding<TView, TValue> : MvxAndroidTargetBinding where TView : class
    {
        private readonly Action<TView, TValue> iSet;
        private readonly Func<TView, TValue> iGet;
        private readonly Action<TView, EventHandler> iSubscribe;
        private readonly Action<TView, EventHandler> iUnsubscribe;

        public MvxAndroidViewBinding(TView aView, Action<TView, TValue> aSet, Func<TView, TValue> aGet = null, Action<TView, EventHandler> aSubscribe = null, Action<TView, EventHandler> aUnsubscribe = null)
            : base(aView)
        {
            iSet = aSet;
            iGet = aGet;
            iSubscribe = aSubscribe;
            iUnsubscribe = aUnsubscribe;
        }

        public override Type TargetType => typeof(TValue);
        public override MvxBindingMode DefaultMode => iSubscribe != null ? MvxBindingMode.TwoWay : MvxBindingMode.OneWay;
        protected override void SetValueImpl(object aTarget, object aValue) => iSet((TView)aTarget, (TValue)aValue);
        public override void SubscribeToEvents() => iSubscribe?.Invoke((TView)Target, Changed);

        private void Changed(object aSender, EventArgs aArgs) => FireValueChanged(iGet((TView)Target));

        protected override void Dispose(bool aIsDisposing)
        {
            if (Target != null)
            {
                iUnsubscribe?.Invoke((TView)Target, Changed);
            }
        }
    }

    /// <summary>A view's Click runs the bound command (when it can execute); Enabled follows CanExecute.</summary>
    public class MvxViewClickBinding : MvxAndroidTargetBinding
    {
        private ICommand iCommand;

        public MvxViewClickBinding(View aView) : base(aView)
        {
            aView.Click += Clicked;
        }

        public override Type TargetType => typeof(ICommand);

        protected override void SetValueImpl(object aTarget, object aValue)
        {
            if (iCommand != null)
            {
                iCommand.CanExecuteChanged -= CanExecuteChanged;
            }
            iCommand = aValue as ICommand;
            if (iCommand != null)
            {
                iCommand.CanExecuteChanged += CanExecuteChanged;
            }
            CanExecuteChanged(null, EventArgs.Empty);
        }

        private void CanExecuteChanged(object aSender, EventArgs aArgs)
        {
            if (Target is View view)
            {
                view.Enabled = iCommand?.CanExecute(null) ?? false;
            }
        }

        private void Clicked(object aSender, EventArgs aArgs)
        {
            if (iCommand?.CanExecute(null) == true)
            {
                iCommand.Execute(null);
            }
        }

        protected override void Dispose(bool aIsDisposing)
        {
            if (Target is View view)
            {
                view.Click -= Clicked;
            }
            if (iCommand != null)
            {
                iCommand.CanExecuteChanged -= CanExecuteChanged;
            }
        }
    }
}

namespace MvvmCross.Binding.Droid
{
    /// <summary>Registers the Android target bindings and default binding names.</summary>
    public class MvxAndroidBindingBuilder : MvxBindingBuilder
    {
        protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry aRegistry)
        {
            aRegistry.RegisterCustomBindingFactory<TextView>("Text", v => new MvxAndroidViewBinding<TextView, string>(v, (t, s) => t.Text = s ?? "", t => t.Text,
                (t, h) => t.AfterTextChanged += h.Invoke, (t, h) => t.AfterTextChanged -= h.Invoke));
            aRegistry.RegisterCustomBindingFactory<CompoundButton>("Checked", v => new MvxAndroidViewBinding<CompoundButton, bool>(v, (t, b) => t.Checked = b, t => t.Checked,
                (t, h) => t.CheckedChange += h.Invoke, (t, h) => t.CheckedChange -= h.Invoke));
            // Progress is read back here only when a touch on the seek bar ends, unlike
            // MvvmCross's seek bar binding, which reports each progress change the user makes.
            aRegistry.RegisterCustomBindingFactory<SeekBar>("Progress", v => new MvxAndroidViewBinding<SeekBar, int>(v, (t, p) => t.Progress = p, t => t.Progress,
                (t, h) => t.StopTrackingTouch += h.Invoke, (t, h) => t.StopTrackingTouch -= h.Invoke));
            aRegistry.RegisterCustomBindingFactory<View>("Visibility", v => new MvxAndroidViewBinding<View, ViewStates>(v, (t, s) => t.Visibility = s));
            aRegistry.RegisterCustomBindingFactory<View>("Visible", v => new MvxAndroidViewBinding<View, bool>(v, (t, b) => t.Visibility = b ? ViewStates.Visible : ViewStates.Gone));
            aRegistry.RegisterCustomBindingFactory<View>("Hidden", v => new MvxAndroidViewBinding<View, bool>(v, (t, b) => t.Visibility = b ? ViewStates.Gone : ViewStates.Visible));
            aRegistry.RegisterCustomBindingFactory<View>("BackgroundColor", v => new MvxAndroidViewBinding<View, Android.Graphics.Color>(v, (t, c) => t.SetBackgroundColor(c)));
            aRegistry.RegisterCustomBindingFactory<View>("Click", v => new MvxViewClickBinding(v));
            aRegistry.RegisterCustomBindingFactory<MvxSpinner>("SelectedItem", v => new MvxSpinnerSelectedItemBinding(v));
            aRegistry.RegisterCustomBindingFactory<Android.App.Activity>("Title", v => new MvxAndroidViewBinding<Android.App.Activity, string>(v, (t, s) => t.Title = s));
        }

        protected override void FillDefaultBindingNames(IMvxBindingNameRegistry aRegistry)
        {
            aRegistry.AddOrOverwrite(typeof(TextView), "Text");
            aRegistry.AddOrOverwrite(typeof(CompoundButton), "Checked");
            aRegistry.AddOrOverwrite(typeof(SeekBar), "Progress");
            aRegistry.AddOrOverwrite(typeof(Button), "Click");
        }
    }
}
