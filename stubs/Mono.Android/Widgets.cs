// Stand-in for Android.Widget: widgets as plain objects holding their properties and raising their
// events when a run calls them (text typed, a check, a seek, an item click), plus PopupWindow and Toast
// that record what they show.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    /// <summary>Text, with the events typing raises.</summary>
    public class TextView : View
    {
        private string iText = "";

        public TextView(Context aContext) : base(aContext) { }
        public TextView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
        public TextView(Context aContext, IAttributeSet aAttrs, int aDefStyleAttr) : base(aContext, aAttrs, aDefStyleAttr) { }

        /// <summary>Setting it (in code or as typing) goes through SetText and raises TextChanged and AfterTextChanged.</summary>
        public string Text
        {
            get => iText;
            set => SetText(new Java.Lang.String(value), BufferType.Normal);
        }

        public string Hint { get; set; }
        public PaintFlags PaintFlags { get; set; }
        public IMovementMethod MovementMethod { get; set; }
        public bool LinksClickable { get; set; }
        public GravityFlags Gravity { get; set; }
        public IInputFilter[] Filters { get; private set; }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        /// <summary>
        /// Returns without raising any event when the new text equals the current one, unlike
        /// Android, whose setText notifies its text watchers even then; aType is ignored, and no
        /// before-change event is raised.
        /// </summary>
        public virtual void SetText(Java.Lang.ICharSequence aText, BufferType aType)
        {
            var text = aText?.ToString() ?? "";
            if (text == iText)
            {
                return;
            }
            iText = text;
            TextChanged?.Invoke(this, new TextChangedEventArgs(text));
            AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new Java.Lang.String(text)));
        }

        public void SetText(string aText) => Text = aText;
        public void SetText(string aText, BufferType aType) => SetText(new Java.Lang.String(aText), aType);
        public void SetText(int aResId) => Text = Context.GetString(aResId);
        /// <summary>
        /// Only stores the filters; text set or typed here never passes through them, unlike
        /// Android, which applies input filters to the text.
        /// </summary>
        public void SetFilters(IInputFilter[] aFilters) => Filters = aFilters;

        /// <summary>The keyboard's action key, as a run presses it.</summary>
        public bool OnEditorAction(ImeAction aAction)
        {
            // Raises EditorAction and does nothing else: when no handler sets Handled, nothing
            // moves focus or closes the keyboard, unlike Android's default handling of the Next
            // and Done actions.
            var args = new EditorActionEventArgs(false, aAction, null);
            EditorAction?.Invoke(this, args);
            return args.Handled;
        }

        public enum BufferType
        {
            Normal = 0,
            Spannable = 1,
            Editable = 2,
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool aHandled, ImeAction aActionId, KeyEvent aEvent)
            {
                Handled = aHandled;
                ActionId = aActionId;
                Event = aEvent;
            }

            public bool Handled { get; set; }
            public ImeAction ActionId { get; }
            public KeyEvent Event { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }

        public int SelectionStart { get; private set; }
        /// <summary>
        /// Any index is stored as it is, with no check against the text's length, unlike Android,
        /// which throws for an index outside the text.
        /// </summary>
        public void SetSelection(int aIndex) => SelectionStart = aIndex;
    }

    public class Button : TextView
    {
        public Button(Context aContext) : base(aContext) { }
        public Button(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
        public Button(Context aContext, IAttributeSet aAttrs, int aDefStyleAttr) : base(aContext, aAttrs, aDefStyleAttr) { }
    }

    /// <summary>A two-state button; Checked raises CheckedChange when it changes.</summary>
    public class CompoundButton : Button
    {
        private bool iChecked;

        public CompoundButton(Context aContext) : base(aContext) { }
        public CompoundButton(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }

        public bool Checked
        {
            get => iChecked;
            set
            {
                if (iChecked != value)
                {
                    iChecked = value;
                    CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                }
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public void Toggle() => Checked = !Checked;

        /// <summary>A tap toggles the button first, then runs the click listeners, as Android does.</summary>
        public override bool PerformClick()
        {
            // Toggles only while Enabled, unlike Android's CompoundButton.performClick, which
            // toggles without checking whether the button is enabled.
            if (Enabled)
            {
                Toggle();
            }
            return base.PerformClick();
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool aIsChecked) { IsChecked = aIsChecked; }
            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
    }

    public class ToggleButton : CompoundButton
    {
        public ToggleButton(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
    }

    /// <summary>
    /// Toggle and a click flip this button both ways here, since it inherits CompoundButton's
    /// Toggle, unlike Android, where toggling an already checked radio button leaves it checked;
    /// checking one here also never unchecks the others in its RadioGroup.
    /// </summary>
    public class RadioButton : CompoundButton
    {
        public RadioButton(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
    }

    public class CheckedTextView : TextView
    {
        public CheckedTextView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }

        public bool Checked { get; set; }
    }

    public class ImageView : View
    {
        public ImageView(Context aContext) : base(aContext) { }
        public ImageView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
        public ImageView(Context aContext, IAttributeSet aAttrs, int aDefStyleAttr) : base(aContext, aAttrs, aDefStyleAttr) { }

        public Drawable Drawable { get; private set; }

        public virtual void SetImageDrawable(Drawable aDrawable) => Drawable = aDrawable;
        public void SetImageResource(int aResId) => Drawable = aResId == 0 ? null : new Drawable { ResourceId = aResId };
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
    }

    public class ProgressBar : View
    {
        private int iProgress;

        public ProgressBar(Context aContext) : base(aContext) { }
        public ProgressBar(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
        public ProgressBar(Context aContext, IAttributeSet aAttrs, int aDefStyleAttr) : base(aContext, aAttrs, aDefStyleAttr) { }

        /// <summary>
        /// Lowering Max leaves a larger Progress as it is until Progress is next set, unlike
        /// Android, where setMax brings the current progress down to the new maximum.
        /// </summary>
        public int Max { get; set; } = 100;

        public int Progress
        {
            get => iProgress;
            set => SetProgress(value, false);
        }

        internal virtual void SetProgress(int aProgress, bool aFromUser) => iProgress = Math.Max(0, Math.Min(Max, aProgress));
    }

    /// <summary>A slider; Seek is a user's drag, raising the touch and change events.</summary>
    public class SeekBar : ProgressBar
    {
        public SeekBar(Context aContext) : base(aContext) { }
        public SeekBar(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
        public SeekBar(Context aContext, IAttributeSet aAttrs, int aDefStyleAttr) : base(aContext, aAttrs, aDefStyleAttr) { }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<StartTrackingTouchEventArgs> StartTrackingTouch;
        public event EventHandler<StopTrackingTouchEventArgs> StopTrackingTouch;

        internal override void SetProgress(int aProgress, bool aFromUser)
        {
            var old = Progress;
            base.SetProgress(aProgress, aFromUser);
            if (old != Progress)
            {
                ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, Progress, aFromUser));
            }
        }

        public void Seek(int aProgress)
        {
            StartTrackingTouch?.Invoke(this, new StartTrackingTouchEventArgs(this));
            SetProgress(aProgress, true);
            StopTrackingTouch?.Invoke(this, new StopTrackingTouchEventArgs(this));
        }

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar aSeekBar, int aProgress, bool aFromUser) { SeekBar = aSeekBar; Progress = aProgress; FromUser = aFromUser; }
            public SeekBar SeekBar { get; }
            public int Progress { get; }
            public bool FromUser { get; }
        }

        public class StartTrackingTouchEventArgs : EventArgs
        {
            public StartTrackingTouchEventArgs(SeekBar aSeekBar) { SeekBar = aSeekBar; }
            public SeekBar SeekBar { get; }
        }

        public class StopTrackingTouchEventArgs : EventArgs
        {
            public StopTrackingTouchEventArgs(SeekBar aSeekBar) { SeekBar = aSeekBar; }
            public SeekBar SeekBar { get; }
        }
    }

    public class RatingBar : ProgressBar
    {
        public RatingBar(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }

        private float iRating;

        public float Rating
        {
            get => iRating;
            set
            {
                // The rating is stored as given, apart from Progress and Max and with no limit to
                // a number of stars, unlike Android, where the rating is held as the bar's
                // progress.
                iRating = value;
                RatingBarChange?.Invoke(this, new RatingBarChangeEventArgs(value, false));
            }
        }

        public event EventHandler<RatingBarChangeEventArgs> RatingBarChange;

        public class RatingBarChangeEventArgs : EventArgs
        {
            public RatingBarChangeEventArgs(float aRating, bool aFromUser) { Rating = aRating; FromUser = aFromUser; }
            public float Rating { get; }
            public bool FromUser { get; }
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context aContext) : base(aContext) { }
        public FrameLayout(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
        public FrameLayout(Context aContext, IAttributeSet aAttrs, int aDefStyleAttr) : base(aContext, aAttrs, aDefStyleAttr) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context aContext) : base(aContext) { }
        public LinearLayout(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
        public LinearLayout(Context aContext, IAttributeSet aAttrs, int aDefStyleAttr) : base(aContext, aAttrs, aDefStyleAttr) { }

        public Orientation Orientation { get; set; }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context aContext) : base(aContext) { }
        public RelativeLayout(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
        public RelativeLayout(Context aContext, IAttributeSet aAttrs, int aDefStyleAttr) : base(aContext, aAttrs, aDefStyleAttr) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
    }

    /// <summary>A group of radio buttons; Check selects one and raises CheckedChange.</summary>
    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }

        public int CheckedRadioButtonId { get; private set; } = NoId;
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>
        /// Always raises CheckedChange, even when aId is already the checked one, unlike Android,
        /// which returns early in that case.
        /// </summary>
        public void Check(int aId)
        {
            CheckedRadioButtonId = aId;
            for (int i = 0; i < ChildCount; i++)
            {
                if (GetChildAt(i) is RadioButton button)
                {
                    button.Checked = button.Id == aId;
                }
            }
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(aId));
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int aCheckedId) { CheckedId = aCheckedId; }
            public int CheckedId { get; }
        }
    }

    public interface IAdapter : IJavaObject
    {
        int Count { get; }
        Java.Lang.Object GetItem(int aPosition);
        long GetItemId(int aPosition);
        View GetView(int aPosition, View aConvertView, ViewGroup aParent);
    }

    public interface IListAdapter : IAdapter
    {
    }

    public interface ISpinnerAdapter : IAdapter
    {
        View GetDropDownView(int aPosition, View aConvertView, ViewGroup aParent);
    }

    public interface IWrapperListAdapter : IListAdapter
    {
        IListAdapter WrappedAdapter { get; }
    }

    /// <summary>The base of list adapters; NotifyDataSetChanged tells the list views that show it.</summary>
    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int aPosition);
        public abstract long GetItemId(int aPosition);
        public abstract View GetView(int aPosition, View aConvertView, ViewGroup aParent);
        public virtual View GetDropDownView(int aPosition, View aConvertView, ViewGroup aParent) => GetView(aPosition, aConvertView, aParent);
        public virtual int ViewTypeCount => 1;
        public virtual int GetItemViewType(int aPosition) => 0;
        public virtual bool HasStableIds => false;
        public virtual bool IsEnabled(int aPosition) => true;

        public event EventHandler DataSetChanged;

        public virtual void NotifyDataSetChanged() => DataSetChanged?.Invoke(this, EventArgs.Empty);
        /// <summary>
        /// Raises the same DataSetChanged event as NotifyDataSetChanged, unlike Android, where
        /// invalidation reaches observers through a separate invalidated callback.
        /// </summary>
        public virtual void NotifyDataSetInvalidated() => NotifyDataSetChanged();
    }

    /// <summary>Wraps a list adapter with header and footer views before and after its items.</summary>
    public class HeaderViewListAdapter : Java.Lang.Object, IWrapperListAdapter
    {
        private readonly IList<ListView.FixedViewInfo> iHeaders;
        private readonly IList<ListView.FixedViewInfo> iFooters;

        public HeaderViewListAdapter(IList<ListView.FixedViewInfo> aHeaders, IList<ListView.FixedViewInfo> aFooters, IListAdapter aAdapter)
        {
            iHeaders = aHeaders ?? new List<ListView.FixedViewInfo>();
            iFooters = aFooters ?? new List<ListView.FixedViewInfo>();
            WrappedAdapter = aAdapter;
        }

        public IListAdapter WrappedAdapter { get; }
        public int HeadersCount => iHeaders.Count;
        public virtual int Count => iHeaders.Count + (WrappedAdapter?.Count ?? 0) + iFooters.Count;

        public virtual Java.Lang.Object GetItem(int aPosition) => At(aPosition, h => h.Data, p => WrappedAdapter.GetItem(p));
        public virtual long GetItemId(int aPosition) => At(aPosition, h => -1L, p => WrappedAdapter.GetItemId(p));
        public virtual View GetView(int aPosition, View aConvertView, ViewGroup aParent) => At(aPosition, h => h.View, p => WrappedAdapter.GetView(p, aConvertView, aParent));

        private T At<T>(int aPosition, Func<ListView.FixedViewInfo, T> aFixed, Func<int, T> aItem)
        {
            if (aPosition < iHeaders.Count)
            {
                return aFixed(iHeaders[aPosition]);
            }
            var position = aPosition - iHeaders.Count;
            var count = WrappedAdapter?.Count ?? 0;
            return position < count ? aItem(position) : aFixed(iFooters[position - count]);
        }
    }

    public interface ISectionIndexer : IJavaObject
    {
        int GetPositionForSection(int aSectionIndex);
        int GetSectionForPosition(int aPosition);
        Java.Lang.Object[] GetSections();
    }

    /// <summary>A view showing an adapter's items; PerformItemClick is a tap on one.</summary>
    public abstract class AdapterView : ViewGroup
    {

        protected AdapterView(Context aContext) : base(aContext) { }
        protected AdapterView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
        protected AdapterView(Context aContext, IAttributeSet aAttrs, int aDefStyleAttr) : base(aContext, aAttrs, aDefStyleAttr) { }
        protected AdapterView(IntPtr aHandle, JniHandleOwnership aTransfer) : base(aHandle, aTransfer) { }

        public virtual IListAdapter Adapter { get; set; }
        public int Count => Adapter?.Count ?? 0;
        public int SelectedItemPosition { get; protected set; } = -1;
        /// <summary>
        /// Always 0 here, since nothing scrolls, unlike Android, where it follows the list's scroll
        /// position.
        /// </summary>
        public int FirstVisiblePosition => 0;

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public IOnItemClickListener OnItemClickListener { get; set; }
        public virtual void SetSelection(int aPosition) => SelectedItemPosition = aPosition;

        /// <summary>The position of the item a view (or one of its descendants) shows, or -1.</summary>
        public int GetPositionForView(View aView)
        {
            for (var v = aView; v != null; v = v.Parent as View)
            {
                if (v.Parent == this)
                {
                    return IndexOfChild(v);
                }
            }
            return -1;
        }

        public virtual bool PerformItemClick(View aView, int aPosition, long aId)
        {
            OnItemClickListener?.OnItemClick(this, aView, aPosition, aId);
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, aView, aPosition, aId));
            return OnItemClickListener != null || ItemClick != null;
        }

        public virtual bool PerformItemLongClick(View aView, int aPosition, long aId)
        {
            var args = new ItemLongClickEventArgs(true, this, aView, aPosition, aId);
            ItemLongClick?.Invoke(this, args);
            return args.Handled;
        }

        /// <summary>
        /// The view handed to ItemSelected is always null here, unlike Android, which passes the
        /// selected item's view.
        /// </summary>
        protected void OnItemSelected(int aPosition) => ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, null, aPosition, Adapter?.GetItemId(aPosition) ?? aPosition));

        public interface IOnItemClickListener : IJavaObject
        {
            void OnItemClick(AdapterView aParent, View aView, int aPosition, long aId);
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView aParent, View aView, int aPosition, long aId) { Parent = aParent; View = aView; Position = aPosition; Id = aId; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemLongClickEventArgs : ItemClickEventArgs
        {
            public ItemLongClickEventArgs(bool aHandled, AdapterView aParent, View aView, int aPosition, long aId) : base(aParent, aView, aPosition, aId) { Handled = aHandled; }
            public bool Handled { get; set; }
        }

        public class ItemSelectedEventArgs : ItemClickEventArgs
        {
            public ItemSelectedEventArgs(AdapterView aParent, View aView, int aPosition, long aId) : base(aParent, aView, aPosition, aId) { }
        }
    }

    public enum ChoiceMode
    {
        None = 0,
        Single = 1,
        Multiple = 2,
        MultipleModal = 3,
    }

    public enum ScrollState
    {
        Idle = 0,
        TouchScroll = 1,
        Fling = 2,
    }

    /// <summary>
    /// A list or grid: item checks and scrolling. The choice mode comes from the layout (android:choiceMode);
    /// in it a tap checks or unchecks the item as on Android (in MultipleModal mode only while the action
    /// mode is open, and then instead of an item click), and in MultipleModal mode a long press opens the
    /// action mode through the listener and checks the item. A touch held on a row long-presses its item.
    /// As on Android, it shows the adapter's views of the items in view as its children, one under another
    /// from the top at a fixed height (nothing is laid out here, so a list is as tall as the display), and
    /// lays them out again at its next layout when the adapter's data changes, handing the adapter the
    /// view shown before at each position to reuse.
    /// </summary>
    public abstract class AbsListView : AdapterView
    {
        private const int kRowHeight = 64;
        private static readonly string[] kChoiceModes = { "none", "singleChoice", "multipleChoice", "multipleChoiceModal" };
        private readonly SparseBooleanArray iChecked = new SparseBooleanArray();
        private readonly HeldTouch iHeldTouch = new HeldTouch();
        private IMultiChoiceModeListener iMultiChoiceModeListener;
        private ActionMode iChoiceActionMode;
        private IOnScrollListener iOnScrollListener;
        private ChoiceMode iChoiceMode;
        private bool iLayoutRequested;

        protected AbsListView(Context aContext) : base(aContext) { }
        protected AbsListView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { iChoiceMode = ChoiceModeOf(aAttrs); }
        protected AbsListView(Context aContext, IAttributeSet aAttrs, int aDefStyleAttr) : base(aContext, aAttrs, aDefStyleAttr) { iChoiceMode = ChoiceModeOf(aAttrs); }
        protected AbsListView(IntPtr aHandle, JniHandleOwnership aTransfer) : base(aHandle, aTransfer) { }

        public override IListAdapter Adapter
        {
            get => base.Adapter;
            set
            {
                foreach (var old in Notifiers(base.Adapter))
                {
                    old.DataSetChanged -= DataSetChanged;
                }
                base.Adapter = value;
                foreach (var adapter in Notifiers(value))
                {
                    adapter.DataSetChanged += DataSetChanged;
                }
                DataSetChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>The adapters that tell of data changes: the view's, and the one it wraps (a header adapter passes the view's observer on to it).</summary>
        private static IEnumerable<BaseAdapter> Notifiers(IListAdapter aAdapter) => new[] { aAdapter, (aAdapter as IWrapperListAdapter)?.WrappedAdapter }.OfType<BaseAdapter>();

        private void DataSetChanged(object aSender, EventArgs aArgs)
        {
            if (!iLayoutRequested)
            {
                iLayoutRequested = true;
                Post(LayoutRows);
            }
        }

        private void LayoutRows()
        {
            iLayoutRequested = false;
            var display = new Point();
            new Display().GetSize(display);
            int rows = Math.Min(Count, display.Y / kRowHeight);
            for (int i = 0; i < rows; i++)
            {
                View old = GetChildAt(i);
                View row = Adapter.GetView(i, old, this);
                if (row != old)
                {
                    RemoveView(old);
                    AddView(row, i);
                }
                row.Layout(0, i * kRowHeight, Width, (i + 1) * kRowHeight);
            }
            while (ChildCount > rows)
            {
                RemoveView(GetChildAt(rows));
            }
        }

        /// <summary>Setting it (even to itself) ends an open action mode; MultipleModal also clears the checks.</summary>
        public ChoiceMode ChoiceMode
        {
            get => iChoiceMode;
            set
            {
                iChoiceMode = value;
                iChoiceActionMode?.Finish();
                if (value == ChoiceMode.MultipleModal)
                {
                    ClearChoices();
                }
            }
        }

        public bool FastScrollEnabled { get; set; }
        public SparseBooleanArray CheckedItemPositions => iChecked;

        public void SetMultiChoiceModeListener(IMultiChoiceModeListener aListener) => iMultiChoiceModeListener = aListener;
        public void SetOnScrollListener(IOnScrollListener aListener) => iOnScrollListener = aListener;
        public bool IsItemChecked(int aPosition) => iChecked.Get(aPosition);

        public void SetItemChecked(int aPosition, bool aValue)
        {
            if (ChoiceMode == ChoiceMode.None || iChecked.Get(aPosition) == aValue)
            {
                return;
            }
            if (ChoiceMode == ChoiceMode.Single && aValue)
            {
                iChecked.Clear();
            }
            iChecked.Put(aPosition, aValue);
            if (ChoiceMode == ChoiceMode.MultipleModal && iMultiChoiceModeListener != null)
            {
                if (aValue && iChoiceActionMode == null)
                {
                    iChoiceActionMode = StartActionMode(new ChoiceCallback(this));
                }
                if (iChoiceActionMode != null)
                {
                    iMultiChoiceModeListener.OnItemCheckedStateChanged(iChoiceActionMode, aPosition, Adapter?.GetItemId(aPosition) ?? aPosition, aValue);
                    if (iChecked.Size() == 0)
                    {
                        iChoiceActionMode.Finish();
                    }
                }
            }
        }

        public void ClearChoices() => iChecked.Clear();

        public override bool PerformItemClick(View aView, int aPosition, long aId)
        {
            if (iChoiceMode == ChoiceMode.MultipleModal && iChoiceActionMode != null)
            {
                SetItemChecked(aPosition, !IsItemChecked(aPosition));
                return true;
            }
            if (iChoiceMode == ChoiceMode.Multiple || iChoiceMode == ChoiceMode.Single)
            {
                SetItemChecked(aPosition, iChoiceMode == ChoiceMode.Single || !IsItemChecked(aPosition));
            }
            return base.PerformItemClick(aView, aPosition, aId) || iChoiceMode != ChoiceMode.None;
        }

        public override bool PerformItemLongClick(View aView, int aPosition, long aId)
        {
            if (iChoiceMode != ChoiceMode.MultipleModal)
            {
                return base.PerformItemLongClick(aView, aPosition, aId);
            }
            if (iChoiceActionMode == null)
            {
                SetItemChecked(aPosition, true);
            }
            return true;
        }

        private static ChoiceMode ChoiceModeOf(IAttributeSet aAttrs) =>
            (ChoiceMode)Math.Max(0, Array.IndexOf(kChoiceModes, aAttrs?.GetAttributeValue("http://schemas.android.com/apk/res/android", "choiceMode")));

        /// <summary>The position of the item at a point: items are laid out one per child view.</summary>
        public int PointToPosition(int aX, int aY)
        {
            for (int i = 0; i < ChildCount; i++)
            {
                var child = GetChildAt(i);
                if (aY >= child.Top && aY < child.Bottom)
                {
                    return FirstVisiblePosition + i;
                }
            }
            return -1;
        }

        public override bool OnTouchEvent(MotionEvent aEvent)
        {
            iHeldTouch.OnTouchEvent(aEvent, aDown =>
            {
                int position = PointToPosition((int)aDown.GetX(), (int)aDown.GetY());
                if (position >= 0)
                {
                    PerformItemLongClick(GetChildAt(position - FirstVisiblePosition), position, Adapter.GetItemId(position));
                }
            });
            return true;
        }

        /// <summary>
        /// An empty body: nothing moves, unlike Android, which scrolls the list by aDistance pixels
        /// over aDuration milliseconds.
        /// </summary>
        public void SmoothScrollBy(int aDistance, int aDuration)
        {
        }

        /// <summary>A scroll, as a run makes it.</summary>
        public void Scroll(ScrollState aState)
        {
            iOnScrollListener?.OnScrollStateChanged(this, aState);
            iOnScrollListener?.OnScroll(this, FirstVisiblePosition, ChildCount, Count);
        }

        private class ChoiceCallback : Java.Lang.Object, ActionMode.ICallback
        {
            private readonly AbsListView iList;

            public ChoiceCallback(AbsListView aList) { iList = aList; }

            public bool OnActionItemClicked(ActionMode aMode, IMenuItem aItem) => iList.iMultiChoiceModeListener.OnActionItemClicked(aMode, aItem);
            public bool OnCreateActionMode(ActionMode aMode, IMenu aMenu) => iList.iMultiChoiceModeListener.OnCreateActionMode(aMode, aMenu);
            public bool OnPrepareActionMode(ActionMode aMode, IMenu aMenu) => iList.iMultiChoiceModeListener.OnPrepareActionMode(aMode, aMenu);

            public void OnDestroyActionMode(ActionMode aMode)
            {
                iList.iMultiChoiceModeListener.OnDestroyActionMode(aMode);
                iList.iChoiceActionMode = null;
                iList.ClearChoices();
            }
        }

        public interface IMultiChoiceModeListener : ActionMode.ICallback
        {
            void OnItemCheckedStateChanged(ActionMode aMode, int aPosition, long aId, bool aChecked);
        }

        public interface IOnScrollListener : IJavaObject
        {
            void OnScroll(AbsListView aView, int aFirstVisibleItem, int aVisibleItemCount, int aTotalItemCount);
            void OnScrollStateChanged(AbsListView aView, ScrollState aScrollState);
        }
    }

    /// <summary>A list of rows, laid out as AbsListView lays out its items, after its header views and before its footer views.</summary>
    public class ListView : AbsListView
    {
        private readonly List<FixedViewInfo> iHeaders = new List<FixedViewInfo>();
        private readonly List<FixedViewInfo> iFooters = new List<FixedViewInfo>();

        public ListView(Context aContext) : base(aContext) { }
        public ListView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
        public ListView(Context aContext, IAttributeSet aAttrs, int aDefStyleAttr) : base(aContext, aAttrs, aDefStyleAttr) { }

        public void AddHeaderView(View aView) => AddHeaderView(aView, null, true);
        /// <summary>
        /// A header added after Adapter was set, while the list had no headers or footers, is not
        /// shown, since nothing wraps the adapter at that point, unlike Android, which wraps it
        /// then; a header added to an already wrapped list shows only after the next data change.
        /// </summary>
        public void AddHeaderView(View aView, Java.Lang.Object aData, bool aIsSelectable) => iHeaders.Add(new FixedViewInfo(this) { View = aView, Data = aData, IsSelectable = aIsSelectable });
        public void AddFooterView(View aView) => iFooters.Add(new FixedViewInfo(this) { View = aView, IsSelectable = true });

        public override IListAdapter Adapter
        {
            get => base.Adapter;
            set => base.Adapter = iHeaders.Count + iFooters.Count > 0 ? new HeaderViewListAdapter(iHeaders, iFooters, value) : value;
        }

        /// <summary>A header or footer view and the data it stands for.</summary>
        public class FixedViewInfo : Java.Lang.Object
        {
            public FixedViewInfo(ListView aList)
            {
            }

            public View View { get; set; }
            public Java.Lang.Object Data { get; set; }
            public bool IsSelectable { get; set; }
        }
    }

    /// <summary>A grid of items, laid out as AbsListView lays out its items (nothing sets its columns here, so an item a row).</summary>
    public class GridView : AbsListView
    {
        public GridView(Context aContext) : base(aContext) { }
        public GridView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
        public GridView(Context aContext, IAttributeSet aAttrs, int aDefStyleAttr) : base(aContext, aAttrs, aDefStyleAttr) { }
        public GridView(IntPtr aHandle, JniHandleOwnership aTransfer) : base(aHandle, aTransfer) { }

        public int NumColumns { get; set; } = 1;
    }

    /// <summary>
    /// A drop-down choice of an adapter's items. SetSelection (the app's, or a run's choice) raises
    /// ItemSelected when the chosen position changes; when the adapter's items change, the choice is kept
    /// in range, and the first item is chosen when none was, as Android does at its next layout.
    /// </summary>
    public class Spinner : AdapterView
    {
        public Spinner(Context aContext) : base(aContext) { }
        public Spinner(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }

        public override IListAdapter Adapter
        {
            get => base.Adapter;
            set
            {
                if (base.Adapter is BaseAdapter old)
                {
                    old.DataSetChanged -= DataSetChanged;
                }
                base.Adapter = value;
                if (value is BaseAdapter adapter)
                {
                    adapter.DataSetChanged += DataSetChanged;
                }
                SelectedItemPosition = -1;
                DataSetChanged(this, EventArgs.Empty);
            }
        }

        public override void SetSelection(int aPosition)
        {
            if (aPosition != SelectedItemPosition && aPosition >= -1 && aPosition < Count)
            {
                SelectedItemPosition = aPosition;
                if (aPosition >= 0)
                {
                    OnItemSelected(aPosition);
                }
            }
        }

        private void DataSetChanged(object aSender, EventArgs aArgs) => SetSelection(Count == 0 ? -1 : Math.Min(Math.Max(SelectedItemPosition, 0), Count - 1));
    }

    /// <summary>A popup over an activity; records its content, the view it shows over and whether it is showing.</summary>
    public class PopupWindow : Java.Lang.Object
    {
        public static readonly List<PopupWindow> Shown = new List<PopupWindow>();

        public PopupWindow(View aContentView, int aWidth, int aHeight, bool aFocusable)
        {
            ContentView = aContentView;
            Width = aWidth;
            Height = aHeight;
            Focusable = aFocusable;
        }

        public View ContentView { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool Focusable { get; set; }
        public bool IsShowing { get; private set; }
        internal View Parent { get; private set; }
        public event EventHandler DismissEvent;

        /// <summary>
        /// Gravity and position are ignored, and a popup already showing is recorded again in
        /// Shown, unlike Android, whose showAtLocation returns early when the popup is already
        /// showing.
        /// </summary>
        public void ShowAtLocation(View aParent, GravityFlags aGravity, int aX, int aY)
        {
            IsShowing = true;
            Parent = aParent;
            lock (Shown)
            {
                Shown.Add(this);
            }
        }

        public void Dismiss()
        {
            if (IsShowing)
            {
                IsShowing = false;
                DismissEvent?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    /// <summary>A short message; Show records it in Shown.</summary>
    public class Toast : Java.Lang.Object
    {
        public static readonly List<string> Shown = new List<string>();

        private Toast(string aText, ToastLength aDuration)
        {
            Text = aText;
            Duration = aDuration;
        }

        public string Text { get; }
        public ToastLength Duration { get; }

        public static Toast MakeText(Context aContext, string aText, ToastLength aDuration) => new Toast(aText, aDuration);
        public static Toast MakeText(Context aContext, int aResId, ToastLength aDuration) => new Toast(aContext.GetString(aResId), aDuration);

        public void Show()
        {
            lock (Shown)
            {
                Shown.Add(Text);
            }
        }
    }
}
