// Stand-in for Android.Views: views as plain objects holding their properties and raising their events
// when a run calls them; the view tree, menus, action modes, windows and input events.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public enum LayerType
    {
        None = 0,
        Software = 1,
        Hardware = 2,
    }

    public interface IViewParent : IJavaObject
    {
    }

    /// <summary>A view: its id, tag, visibility, state and size, and the events a run raises on it.</summary>
    public class View : Java.Lang.Object
    {
        public const int NoId = -1;
        private readonly List<Action> iPosted = new List<Action>();
        private IOnClickListener iOnClickListener;
        private IOnTouchListener iOnTouchListener;
        private bool iEnabled = true;
        internal bool iWindowRoot;

        public View(Context aContext)
        {
            Context = aContext;
        }

        public View(Context aContext, IAttributeSet aAttrs) : this(aContext)
        {
        }

        public View(Context aContext, IAttributeSet aAttrs, int aDefStyleAttr) : this(aContext)
        {
        }

        public View(IntPtr aHandle, JniHandleOwnership aTransfer) : base(aHandle, aTransfer)
        {
            Context = Android.App.Application.Context;
        }

        public Context Context { get; }
        public int Id { get; set; } = NoId;
        public Java.Lang.Object Tag { get; set; }
        public ViewStates Visibility { get; set; }
        public virtual bool Enabled { get => iEnabled; set => iEnabled = value; }
        public bool Selected { get; set; }
        public virtual bool Pressed { get; set; }
        public bool Focusable { get; set; }
        public bool HasFocus { get; private set; }
        public bool Clickable { get; set; }
        public float Alpha { get; set; } = 1;
        public float TranslationX { get; set; }
        public float TranslationY { get; set; }
        public int Width => Right - Left;
        public int Height => Bottom - Top;
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public Color BackgroundColor { get; private set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public bool Activated { get; set; }
        public string ContentDescription { get; set; }
        public float Rotation { get; set; }
        /// <summary>
        /// Here a view counts as laid out only once its size is not zero, whereas Android's
        /// isLaidOut is true after any layout pass, even one that gives a zero size.
        /// </summary>
        public bool IsLaidOut => Width > 0 || Height > 0;
        /// <summary>
        /// Any view with a parent gets its root view as a token here, even when that root is not in
        /// a window, whereas Android gives null for a view that is not attached.
        /// </summary>
        public Java.Lang.Object WindowToken => Parent == null ? null : RootView;
        public IViewParent Parent { get; internal set; }
        public View RootView => Parent is View p ? p.RootView : this;
        internal bool IsAttachedToWindow => RootView.iWindowRoot;
        /// <summary>
        /// Always false in this stub, whereas Android reports true for a view in a
        /// hardware-accelerated window.
        /// </summary>
        public bool IsHardwareAccelerated => false;
        public Android.Content.Res.Resources Resources => Context.Resources;

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<FocusChangeEventArgs> FocusChange;
        public event EventHandler<LayoutChangeEventArgs> LayoutChange;

        public void SetOnClickListener(IOnClickListener aListener) => iOnClickListener = aListener;
        public void SetOnTouchListener(IOnTouchListener aListener) => iOnTouchListener = aListener;
        public void SetBackgroundColor(Color aColor) => BackgroundColor = aColor;
        public void SetPadding(int aLeft, int aTop, int aRight, int aBottom) { PaddingLeft = aLeft; PaddingTop = aTop; PaddingRight = aRight; PaddingBottom = aBottom; }
        public void SetX(float aX) => TranslationX = aX - Left;

        /// <summary>
        /// The layer type and paint are ignored in this stub, whereas Android records the layer
        /// type and uses it when drawing.
        /// </summary>
        public void SetLayerType(LayerType aType, Paint aPaint)
        {
        }

        /// <summary>A click, as a run makes it: the listener and the Click handlers run.</summary>
        public virtual bool PerformClick()
        {
            // Android's performClick calls the click listener even on a disabled view, but a
            // disabled view here runs nothing and returns false.
            if (!Enabled)
            {
                return false;
            }
            iOnClickListener?.OnClick(this);
            Click?.Invoke(this, EventArgs.Empty);
            return iOnClickListener != null || Click != null;
        }

        public bool PerformLongClick()
        {
            var args = new LongClickEventArgs(false);
            LongClick?.Invoke(this, args);
            return args.Handled;
        }

        /// <summary>A touch, as a run makes it: the listener, the Touch handlers, then OnTouchEvent.</summary>
        public bool DispatchTouchEvent(MotionEvent aEvent)
        {
            if (iOnTouchListener?.OnTouch(this, aEvent) == true)
            {
                return true;
            }
            if (Touch != null)
            {
                var args = new TouchEventArgs(true, aEvent);
                Touch(this, args);
                if (args.Handled)
                {
                    return true;
                }
            }
            return OnTouchEvent(aEvent);
        }

        public virtual bool OnTouchEvent(MotionEvent aEvent) => false;

        /// <summary>
        /// Focus is given whatever the view's Focusable, Enabled or Visibility, and no other view
        /// loses focus, whereas Android refuses focus to a view that cannot take it and clears the
        /// previous holder.
        /// </summary>
        public bool RequestFocus()
        {
            HasFocus = true;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            return true;
        }

        public void ClearFocus()
        {
            if (HasFocus)
            {
                HasFocus = false;
                FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
            }
        }

        public View FindViewById(int aId) => aId == NoId ? null : FindViewTraversal(aId);
        public View FindFocus() => HasFocus ? this : (this as ViewGroup)?.Children.Select(c => c.FindFocus()).FirstOrDefault(v => v != null);
        public T FindViewById<T>(int aId) where T : View => FindViewById(aId) as T;
        internal virtual View FindViewTraversal(int aId) => Id == aId ? this : null;

        public bool Post(Action aAction) => new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() => RunPosted(aAction));
        public bool PostDelayed(Action aAction, long aDelayMillis) => new Android.OS.Handler(Android.OS.Looper.MainLooper).PostDelayed(() => RunPosted(aAction), aDelayMillis);

        /// <summary>
        /// This stub does not take the action out of a queue. It only marks it, so that the next
        /// run of that action posted by Post or PostDelayed is skipped, even one posted after this
        /// call. Android removes only callbacks already pending.
        /// </summary>
        public bool RemoveCallbacks(Action aAction)
        {
            lock (iPosted)
            {
                iPosted.Add(aAction);
            }
            return true;
        }

        private void RunPosted(Action aAction)
        {
            lock (iPosted)
            {
                if (iPosted.Remove(aAction))
                {
                    return;
                }
            }
            aAction();
        }

        /// <summary>
        /// Does nothing here, whereas Android schedules a redraw of the view.
        /// </summary>
        public void Invalidate()
        {
        }

        /// <summary>
        /// Does nothing here, whereas Android schedules a new layout pass.
        /// </summary>
        public void RequestLayout()
        {
        }

        public ActionMode StartActionMode(ActionMode.ICallback aCallback) => ActionMode.Start(Context, aCallback);

        /// <summary>Measures and places the view, as the host's layout pass would.</summary>
        public void Measure(int aWidthMeasureSpec, int aHeightMeasureSpec) => OnMeasure(aWidthMeasureSpec, aHeightMeasureSpec);

        public void Layout(int aLeft, int aTop, int aRight, int aBottom)
        {
            var changed = aLeft != Left || aTop != Top || aRight != Right || aBottom != Bottom;
            int oldWidth = Width, oldHeight = Height;
            Left = aLeft; Top = aTop; Right = aRight; Bottom = aBottom;
            if (changed)
            {
                OnSizeChanged(Width, Height, oldWidth, oldHeight);
            }
            OnLayout(changed, aLeft, aTop, aRight, aBottom);
            if (changed)
            {
                LayoutChange?.Invoke(this, new LayoutChangeEventArgs(aLeft, aTop, aRight, aBottom));
            }
        }

        public void Draw(Canvas aCanvas)
        {
            OnDraw(aCanvas);
            DispatchDraw(aCanvas);
        }

        /// <summary>
        /// Ignored in this stub.
        /// </summary>
        public void SetWillNotDraw(bool aWillNotDraw)
        {
        }

        protected virtual int ComputeVerticalScrollExtent() => Height;
        protected virtual int ComputeVerticalScrollOffset() => 0;
        protected virtual int ComputeVerticalScrollRange() => Height;

        protected virtual void OnMeasure(int aWidthMeasureSpec, int aHeightMeasureSpec) =>
            SetMeasuredDimension(MeasureSpec.GetSize(aWidthMeasureSpec), MeasureSpec.GetSize(aHeightMeasureSpec));

        protected void SetMeasuredDimension(int aWidth, int aHeight)
        {
            MeasuredWidth = aWidth;
            MeasuredHeight = aHeight;
        }

        protected virtual void OnLayout(bool aChanged, int aLeft, int aTop, int aRight, int aBottom)
        {
        }

        protected virtual void OnSizeChanged(int aWidth, int aHeight, int aOldWidth, int aOldHeight)
        {
        }

        protected virtual void OnDraw(Canvas aCanvas)
        {
        }

        protected virtual void DispatchDraw(Canvas aCanvas)
        {
        }

        protected virtual void OnFinishInflate()
        {
        }

        internal void FinishInflate() => OnFinishInflate();

        protected virtual void OnAttachedToWindow()
        {
        }

        protected virtual void OnDetachedFromWindow()
        {
        }

        internal virtual void Attached(bool aAttached)
        {
            if (aAttached)
            {
                OnAttachedToWindow();
            }
            else
            {
                OnDetachedFromWindow();
            }
        }

        public static class MeasureSpec
        {
            public static int GetSize(int aSpec) => aSpec & 0x3fffffff;
            public static MeasureSpecMode GetMode(int aSpec) => (MeasureSpecMode)(aSpec & unchecked((int)0xc0000000));
            public static int MakeMeasureSpec(int aSize, MeasureSpecMode aMode) => (aSize & 0x3fffffff) | (int)aMode;
        }

        public interface IOnClickListener : IJavaObject
        {
            void OnClick(View aView);
        }

        public interface IOnTouchListener : IJavaObject
        {
            bool OnTouch(View aView, MotionEvent aEvent);
        }

        public interface IOnLayoutChangeListener : IJavaObject
        {
            void OnLayoutChange(View aView, int aLeft, int aTop, int aRight, int aBottom, int aOldLeft, int aOldTop, int aOldRight, int aOldBottom);
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool aHandled) { Handled = aHandled; }
            public bool Handled { get; set; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool aHandled, MotionEvent aEvent) { Handled = aHandled; Event = aEvent; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public class LayoutChangeEventArgs : EventArgs
        {
            public LayoutChangeEventArgs(int aLeft, int aTop, int aRight, int aBottom) { Left = aLeft; Top = aTop; Right = aRight; Bottom = aBottom; }
            public int Left { get; }
            public int Top { get; }
            public int Right { get; }
            public int Bottom { get; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool aHasFocus) { HasFocus = aHasFocus; }
            public bool HasFocus { get; }
        }
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 0x40000000,
        AtMost = unchecked((int)0x80000000),
    }

    /// <summary>A view holding child views.</summary>
    public class ViewGroup : View, IViewParent
    {
        private readonly List<View> iChildren = new List<View>();

        public ViewGroup(Context aContext) : base(aContext)
        {
        }

        public ViewGroup(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs)
        {
        }

        public ViewGroup(Context aContext, IAttributeSet aAttrs, int aDefStyleAttr) : base(aContext, aAttrs, aDefStyleAttr)
        {
        }

        public ViewGroup(IntPtr aHandle, JniHandleOwnership aTransfer) : base(aHandle, aTransfer)
        {
        }

        public int ChildCount => iChildren.Count;
        internal IEnumerable<View> Children => iChildren;
        public View GetChildAt(int aIndex) => aIndex >= 0 && aIndex < iChildren.Count ? iChildren[aIndex] : null;
        public int IndexOfChild(View aChild) => iChildren.IndexOf(aChild);

        public virtual void AddView(View aChild) => AddView(aChild, -1);
        public void AddView(View aChild, LayoutParams aParams) { aChild.LayoutParameters = aParams; AddView(aChild, -1); }
        public void AddView(View aChild, int aWidth, int aHeight) => AddView(aChild, new LayoutParams(aWidth, aHeight));

        /// <summary>
        /// Android throws an IllegalStateException here, not a plain Java exception. It also calls
        /// OnAttachedToWindow only when the group is already in a window, while this stub always
        /// calls it.
        /// </summary>
        public virtual void AddView(View aChild, int aIndex)
        {
            if (aChild.Parent != null)
            {
                throw new Java.Lang.Exception("The specified child already has a parent.");
            }
            iChildren.Insert(aIndex < 0 ? iChildren.Count : aIndex, aChild);
            aChild.Parent = this;
            aChild.Attached(true);
        }

        /// <summary>
        /// OnDetachedFromWindow runs here on every removal, even when the group was never in a
        /// window.
        /// </summary>
        public virtual void RemoveView(View aChild)
        {
            if (iChildren.Remove(aChild))
            {
                aChild.Parent = null;
                aChild.Attached(false);
            }
        }

        public void RemoveAllViews()
        {
            foreach (var child in iChildren.ToList())
            {
                RemoveView(child);
            }
        }

        internal override View FindViewTraversal(int aId) =>
            base.FindViewTraversal(aId) ?? iChildren.Select(c => c.FindViewTraversal(aId)).FirstOrDefault(v => v != null);

        internal override void Attached(bool aAttached)
        {
            base.Attached(aAttached);
            foreach (var child in iChildren)
            {
                child.Attached(aAttached);
            }
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int FillParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int aWidth, int aHeight)
            {
                Width = aWidth;
                Height = aHeight;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int aWidth, int aHeight) : base(aWidth, aHeight)
            {
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
        }
    }

    public interface IMenuItem : IJavaObject
    {
        int ItemId { get; }
        string TitleFormatted { get; }
        bool IsVisible { get; }
        bool IsEnabled { get; }
        bool IsChecked { get; }
        View ActionView { get; }
        IMenuItem SetVisible(bool aVisible);
        IMenuItem SetEnabled(bool aEnabled);
        IMenuItem SetChecked(bool aChecked);
        IMenuItem SetTitle(string aTitle);
        IMenuItem SetTitle(int aResId);
        IMenuItem SetIcon(int aResId);
        IMenuItem SetIcon(Android.Graphics.Drawables.Drawable aIcon);
    }

    public interface IMenu : IJavaObject
    {
        int Size();
        IMenuItem GetItem(int aIndex);
        IMenuItem FindItem(int aId);
        IMenuItem Add(int aGroupId, int aItemId, int aOrder, string aTitle);
        void Clear();
    }

    /// <summary>A menu holding its items, as the inflater or the code adds them.</summary>
    public class Menu : Java.Lang.Object, IMenu
    {
        private readonly List<MenuItem> iItems = new List<MenuItem>();

        public Menu(Context aContext)
        {
            Context = aContext;
        }

        public Context Context { get; }
        public int Size() => iItems.Count;
        public IMenuItem GetItem(int aIndex) => iItems[aIndex];
        public IMenuItem FindItem(int aId) => iItems.FirstOrDefault(i => i.ItemId == aId);
        public void Clear() => iItems.Clear();

        /// <summary>
        /// The group id and order are ignored: items keep the order they were added in, whereas
        /// Android sorts them by their order value.
        /// </summary>
        public IMenuItem Add(int aGroupId, int aItemId, int aOrder, string aTitle)
        {
            var item = new MenuItem(aItemId, aTitle);
            iItems.Add(item);
            return item;
        }
    }

    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        public MenuItem(int aId, string aTitle)
        {
            ItemId = aId;
            TitleFormatted = aTitle;
        }

        public int ItemId { get; }
        public string TitleFormatted { get; private set; }
        public bool IsVisible { get; private set; } = true;
        public bool IsEnabled { get; private set; } = true;
        public bool IsChecked { get; private set; }
        public int IconResId { get; private set; }
        public View ActionView { get; set; }
        public IMenuItem SetVisible(bool aVisible) { IsVisible = aVisible; return this; }
        public IMenuItem SetEnabled(bool aEnabled) { IsEnabled = aEnabled; return this; }
        public IMenuItem SetChecked(bool aChecked) { IsChecked = aChecked; return this; }
        public IMenuItem SetTitle(string aTitle) { TitleFormatted = aTitle; return this; }
        public IMenuItem SetTitle(int aResId) => SetTitle(Android.App.Application.Context.GetString(aResId));
        public IMenuItem SetIcon(int aResId) { IconResId = aResId; return this; }
        public IMenuItem SetIcon(Android.Graphics.Drawables.Drawable aIcon) { IconResId = aIcon?.ResourceId ?? 0; return this; }
    }

    /// <summary>Fills a menu from a menu resource's items (id, title, visible).</summary>
    public class MenuInflater : Java.Lang.Object
    {
        private readonly Context iContext;

        public MenuInflater(Context aContext)
        {
            iContext = aContext;
        }

        /// <summary>
        /// Only each item's id, title and visible attributes are read. Icons, enabled and checkable
        /// states, groups and submenus that Android's inflater handles are left out.
        /// </summary>
        public void Inflate(int aMenuRes, IMenu aMenu)
        {
            foreach (var item in System.Xml.Linq.XDocument.Load(ResourceIdManager.FileOf(aMenuRes)).Descendants("item"))
            {
                var id = LayoutInflater.Attribute(item, "id");
                var title = LayoutInflater.Attribute(item, "title");
                aMenu.Add(0, id == null ? View.NoId : ResourceIdManager.IdOf(id), 0, title == null ? null : LayoutInflater.Text(iContext, title))
                    .SetVisible(LayoutInflater.Attribute(item, "visible") != "false");
            }
        }
    }

    /// <summary>A contextual action bar: its callback creates and prepares the menu; Finish ends it.</summary>
    public class ActionMode : Java.Lang.Object
    {
        private ICallback iCallback;
        private bool iFinished;

        /// <summary>The action modes a run has started and not yet finished, in order (the last is on top).</summary>
        public static readonly List<ActionMode> Shown = new List<ActionMode>();

        public IMenu Menu { get; private set; }
        public MenuInflater MenuInflater { get; private set; }
        internal Context Context { get; private set; }
        public bool IsShowing => !iFinished;
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public Java.Lang.Object Tag { get; set; }

        internal static ActionMode Start(Context aContext, ICallback aCallback)
        {
            var mode = new ActionMode { iCallback = aCallback, Context = aContext, Menu = new Menu(aContext), MenuInflater = new MenuInflater(aContext) };
            if (!aCallback.OnCreateActionMode(mode, mode.Menu))
            {
                return null;
            }
            aCallback.OnPrepareActionMode(mode, mode.Menu);
            lock (Shown)
            {
                Shown.Add(mode);
            }
            return mode;
        }

        /// <summary>A press on one of its items, as a run makes it; a hidden item does not show, so a press on it does nothing.</summary>
        public bool Click(int aItemId) => Menu.FindItem(aItemId) is IMenuItem item && item.IsVisible && iCallback.OnActionItemClicked(this, item);

        public void Invalidate() => iCallback.OnPrepareActionMode(this, Menu);

        public void Finish()
        {
            if (!iFinished)
            {
                iFinished = true;
                lock (Shown)
                {
                    Shown.Remove(this);
                }
                iCallback.OnDestroyActionMode(this);
            }
        }

        public interface ICallback : IJavaObject
        {
            bool OnActionItemClicked(ActionMode aMode, IMenuItem aItem);
            bool OnCreateActionMode(ActionMode aMode, IMenu aMenu);
            void OnDestroyActionMode(ActionMode aMode);
            bool OnPrepareActionMode(ActionMode aMode, IMenu aMenu);
        }
    }

    [Flags]
    public enum SoftInput
    {
        StateHidden = 2,
        StateVisible = 4,
        AdjustResize = 16,
        AdjustPan = 32,
    }

    public enum GravityFlags
    {
        NoGravity = 0,
        Center = 17,
        CenterHorizontal = 1,
        Top = 48,
        Bottom = 80,
        Left = 3,
        Right = 5,
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
        {
        }

        public int X { get; set; }
        public int Y { get; set; }
        public GravityFlags Gravity { get; set; }
    }

    public interface IWindowManager : IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    public class Display : Java.Lang.Object
    {
        /// <summary>
        /// Always gives 1080 by 1920 in this stub, whatever the device.
        /// </summary>
        public void GetSize(Point aSize)
        {
            aSize.X = 1080;
            aSize.Y = 1920;
        }

        /// <summary>
        /// Leaves the metrics untouched, whereas Android fills them from the display.
        /// </summary>
        public void GetMetrics(DisplayMetrics aMetrics)
        {
        }
    }

    /// <summary>An activity's or dialog's window: a decor view whose content frame holds the content view.</summary>
    public class Window : Java.Lang.Object
    {
        public Window(Context aContext)
        {
            DecorView = new Android.Widget.FrameLayout(aContext) { iWindowRoot = true };
            Content = new Android.Widget.FrameLayout(aContext) { Id = Android.Resource.Id.Content };
            DecorView.AddView(Content);
        }

        public Android.Widget.FrameLayout DecorView { get; }
        internal Android.Widget.FrameLayout Content { get; }
        public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();
        public SoftInput SoftInputMode { get; private set; }
        public IWindowManager WindowManager { get; } = new DisplayWindowManager();

        public void SetLayout(int aWidth, int aHeight)
        {
            Attributes.Width = aWidth;
            Attributes.Height = aHeight;
        }

        public void SetSoftInputMode(SoftInput aMode) => SoftInputMode = aMode;

        /// <summary>The window manager of the one display.</summary>
        private class DisplayWindowManager : Java.Lang.Object, IWindowManager
        {
            public Display DefaultDisplay { get; } = new Display();
        }
    }

    public enum Keycode
    {
        Back = 4,
        VolumeUp = 24,
        VolumeDown = 25,
        Enter = 66,
        Menu = 82,
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions aAction, Keycode aCode)
        {
            Action = aAction;
            KeyCode = aCode;
        }

        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        Outside = 4,
        PointerDown = 5,
        PointerUp = 6,
        Mask = 255,
    }

    /// <summary>A touch at a point.</summary>
    public class MotionEvent : Java.Lang.Object
    {
        private readonly float iX;
        private readonly float iY;

        private MotionEvent(MotionEventActions aAction, float aX, float aY)
        {
            Action = aAction;
            iX = aX;
            iY = aY;
        }

        /// <summary>
        /// The down and event times and the meta state are ignored, and the event always has one
        /// pointer with id 0.
        /// </summary>
        public static MotionEvent Obtain(long aDownTime, long aEventTime, MotionEventActions aAction, float aX, float aY, int aMetaState) => new MotionEvent(aAction, aX, aY);

        public MotionEventActions Action { get; }
        public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;
        public int ActionIndex => 0;
        public int PointerCount => 1;
        public float RawX => iX;
        public float RawY => iY;
        public float GetX() => iX;
        public float GetY() => iY;
        public float GetX(int aPointerIndex) => iX;
        public float GetY(int aPointerIndex) => iY;
        public int GetPointerId(int aPointerIndex) => 0;
        public int FindPointerIndex(int aPointerId) => aPointerId == 0 ? 0 : -1;
        public void Recycle()
        {
        }
    }

    /// <summary>
    /// Turns touches into gestures: a down then up is a single tap; a move between them a scroll; a down held
    /// still is a long press, after which the touch gives no scroll or tap.
    /// </summary>
    public class GestureDetector : Java.Lang.Object
    {
        private readonly IOnGestureListener iListener;
        private readonly HeldTouch iHeldTouch = new HeldTouch();
        private MotionEvent iDown;

        public GestureDetector(Context aContext, IOnGestureListener aListener)
        {
            iListener = aListener;
        }

        public GestureDetector(IOnGestureListener aListener) : this(null, aListener)
        {
        }

        public bool OnTouchEvent(MotionEvent aEvent)
        {
            iHeldTouch.OnTouchEvent(aEvent, aDown =>
            {
                iDown = null;
                iListener.OnLongPress(aDown);
            });
            switch (aEvent.ActionMasked)
            {
                case MotionEventActions.Down:
                    iDown = aEvent;
                    return iListener.OnDown(aEvent);
                case MotionEventActions.Move:
                    // Android calls OnScroll only once the touch has moved past the touch slop,
                    // with the distance since the last scroll. Here every Move after a down
                    // scrolls, with the distance measured from the down itself, so a move of 3
                    // pixels right gives a distanceX of -3.
                    return iDown != null && iListener.OnScroll(iDown, aEvent, iDown.GetX() - aEvent.GetX(), iDown.GetY() - aEvent.GetY());
                case MotionEventActions.Up:
                    var tap = iDown != null && HeldTouch.Near(iDown, aEvent);
                    iDown = null;
                    return tap && iListener.OnSingleTapUp(aEvent);
            }
            return false;
        }

        /// <summary>
        /// OnFling and OnShowPress are never called by this detector, and it does not detect double
        /// taps.
        /// </summary>
        public interface IOnGestureListener : IJavaObject
        {
            bool OnDown(MotionEvent aEvent);
            bool OnFling(MotionEvent aEvent1, MotionEvent aEvent2, float aVelocityX, float aVelocityY);
            void OnLongPress(MotionEvent aEvent);
            bool OnScroll(MotionEvent aEvent1, MotionEvent aEvent2, float aDistanceX, float aDistanceY);
            void OnShowPress(MotionEvent aEvent);
            bool OnSingleTapUp(MotionEvent aEvent);
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
        {
            public virtual bool OnDown(MotionEvent aEvent) => false;
            public virtual bool OnFling(MotionEvent aEvent1, MotionEvent aEvent2, float aVelocityX, float aVelocityY) => false;
            public virtual void OnLongPress(MotionEvent aEvent) { }
            public virtual bool OnScroll(MotionEvent aEvent1, MotionEvent aEvent2, float aDistanceX, float aDistanceY) => false;
            public virtual void OnShowPress(MotionEvent aEvent) { }
            public virtual bool OnSingleTapUp(MotionEvent aEvent) => false;
        }
    }

    /// <summary>
    /// A touch held still, as Android times a long press: once the down has been held for the long-press
    /// timeout (500 ms) without an Up, a Cancel or a move of the touch slop (8 pixels) away, the long press
    /// runs on the UI thread with the down.
    /// </summary>
    internal class HeldTouch
    {
        private const int kLongPressTimeout = 500;
        private const int kTouchSlop = 8;
        private MotionEvent iDown;

        public static bool Near(MotionEvent aDown, MotionEvent aEvent) =>
            Math.Abs(aDown.GetX() - aEvent.GetX()) < kTouchSlop && Math.Abs(aDown.GetY() - aEvent.GetY()) < kTouchSlop;

        public void OnTouchEvent(MotionEvent aEvent, Action<MotionEvent> aLongPress)
        {
            switch (aEvent.ActionMasked)
            {
                case MotionEventActions.Down:
                    var down = iDown = aEvent;
                    new Android.OS.Handler(Android.OS.Looper.MainLooper).PostDelayed(() =>
                    {
                        if (iDown == down)
                        {
                            iDown = null;
                            aLongPress(down);
                        }
                    }, kLongPressTimeout);
                    break;
                case MotionEventActions.Move:
                    if (iDown != null && !Near(iDown, aEvent))
                    {
                        iDown = null;
                    }
                    break;
                case MotionEventActions.Up:
                case MotionEventActions.Cancel:
                    iDown = null;
                    break;
            }
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Unspecified = 0,
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6,
    }

    public enum ShowFlags
    {
        Implicit = 1,
        Forced = 2,
    }

    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2,
    }

    /// <summary>The soft keyboard: records whether it is shown.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public bool IsShowing { get; private set; }

        public bool ShowSoftInput(View aView, ShowFlags aFlags)
        {
            IsShowing = true;
            return true;
        }

        public bool HideSoftInputFromWindow(object aWindowToken, HideSoftInputFlags aFlags)
        {
            IsShowing = false;
            return true;
        }
    }
}
