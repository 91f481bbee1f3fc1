// Stand-in for the Android support libraries 007 uses (V4 fragments, ContextCompat, ViewPager,
// DrawerLayout; V7 AppCompatActivity, ActionBar, Toolbar, ActionBarDrawerToggle, RecyclerView; Design
// TabLayout). Fragment transactions really add, replace and remove fragments, put their views in the
// container views and run the fragments' lifecycle; popping the back stack undoes a transaction.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.App
{
    /// <summary>A piece of an activity with its own view and lifecycle, run by a FragmentManager.</summary>
    public class Fragment : Java.Lang.Object
    {
        internal FragmentManager.State iState;
        private FragmentManager iChildFragmentManager;

        public Fragment()
        {
        }

        public Fragment(IntPtr aHandle, JniHandleOwnership aTransfer) : base(aHandle, aTransfer)
        {
        }

        public FragmentActivity Activity => FragmentManager?.Activity;
        public Context Context => Activity;
        public Android.Content.Res.Resources Resources => Activity?.Resources ?? Android.Content.Res.Resources.System;
        public Android.Views.View View { get; private set; }
        public Bundle Arguments { get; set; }
        public string Tag { get; internal set; }
        public int Id { get; internal set; }
        public FragmentManager FragmentManager { get; internal set; }
        public Fragment ParentFragment => FragmentManager?.Parent;
        public bool IsAdded => iState > FragmentManager.State.None;
        public bool IsResumed => iState == FragmentManager.State.Resumed;
        public bool IsVisible => IsAdded && View != null && View.Visibility == ViewStates.Visible;
        public bool RetainInstance { get; set; }
        public bool HasOptionsMenu { get; private set; }
        public bool UserVisibleHint { get; set; } = true;

        public FragmentManager ChildFragmentManager => iChildFragmentManager ?? (iChildFragmentManager = new FragmentManager(FragmentManager.Activity, this));

        public string GetString(int aResId) => Resources.GetString(aResId);
        /// <summary>
        /// Only the flag is stored here. Android also asks the host to rebuild the options menu
        /// when the fragment is added.
        /// </summary>
        public void SetHasOptionsMenu(bool aHasMenu) => HasOptionsMenu = aHasMenu;

        /// <summary>
        /// Creates a fragment from its Java class name: the RegisterAttribute name, the .NET full name, or
        /// (as 007's package-prefixed names are) the last part of the name as the type's name.
        /// </summary>
        public static Fragment Instantiate(Context aContext, string aName, Bundle aArgs = null)
        {
            // Android loads the class by its full Java name. This stub also falls back to the
            // first exported fragment type whose simple name matches the last part of the name.
            var shortName = aName.Substring(aName.LastIndexOf('.') + 1);
            var types = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => a.GetExportedTypes())
                .Where(t => typeof(Fragment).IsAssignableFrom(t) && !t.IsAbstract).ToList();
            var type = types.FirstOrDefault(t => t.GetCustomAttribute<RegisterAttribute>()?.Name == aName || t.FullName == aName)
                ?? types.FirstOrDefault(t => t.Name == shortName)
                ?? throw new InvalidOperationException("No fragment class " + aName);
            var fragment = (Fragment)Activator.CreateInstance(type);
            fragment.Arguments = aArgs;
            return fragment;
        }

        internal void MoveTo(FragmentManager.State aState, ViewGroup aContainer)
        {
            while (iState < aState)
            {
                iState++;
                switch (iState)
                {
                    case FragmentManager.State.Created:
                        OnAttach(Activity);
                        // This stub always passes null saved state to OnCreate, OnCreateView and
                        // OnActivityCreated. Android passes the saved bundle when a fragment is
                        // re-created.
                        OnCreate(null);
                        View = OnCreateView(Activity.LayoutInflater, aContainer, null);
                        if (View != null && aContainer != null)
                        {
                            aContainer.AddView(View);
                        }
                        OnActivityCreated(null);
                        iChildFragmentManager?.MoveTo(FragmentManager.State.Created);
                        break;
                    case FragmentManager.State.Started:
                        OnStart();
                        iChildFragmentManager?.MoveTo(FragmentManager.State.Started);
                        break;
                    case FragmentManager.State.Resumed:
                        OnResume();
                        iChildFragmentManager?.MoveTo(FragmentManager.State.Resumed);
                        break;
                }
            }
            while (iState > aState)
            {
                switch (iState)
                {
                    case FragmentManager.State.Resumed:
                        iChildFragmentManager?.MoveTo(FragmentManager.State.Started);
                        OnPause();
                        break;
                    case FragmentManager.State.Started:
                        iChildFragmentManager?.MoveTo(FragmentManager.State.Created);
                        OnStop();
                        break;
                    case FragmentManager.State.Created:
                        iChildFragmentManager?.MoveTo(FragmentManager.State.None);
                        OnDestroyView();
                        (View?.Parent as ViewGroup)?.RemoveView(View);
                        View = null;
                        OnDestroy();
                        OnDetach();
                        break;
                }
                iState--;
            }
        }

        public virtual void OnAttach(Context aContext)
        {
        }

        public virtual void OnCreate(Bundle aSavedInstanceState)
        {
        }

        public virtual Android.Views.View OnCreateView(LayoutInflater aInflater, ViewGroup aContainer, Bundle aSavedInstanceState) => null;

        public virtual void OnActivityCreated(Bundle aSavedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnDetach()
        {
        }

        public virtual void OnSaveInstanceState(Bundle aOutState)
        {
        }

        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration aNewConfig)
        {
        }

        public virtual Android.Views.Animations.Animation OnCreateAnimation(int aTransit, bool aEnter, int aNextAnim) => null;

        public virtual void OnCreateOptionsMenu(IMenu aMenu, MenuInflater aInflater)
        {
        }

        public virtual bool OnOptionsItemSelected(IMenuItem aItem) => false;

        public void StartActivity(Intent aIntent) => Activity.StartActivity(aIntent);

        /// <summary>A fragment's saved state (kept by state pager adapters).</summary>
        public class SavedState : Java.Lang.Object
        {
        }
    }

    /// <summary>A fragment shown as a dialog: OnCreateDialog makes it, and it shows while the fragment is started.</summary>
    public class DialogFragment : Fragment
    {
        public DialogFragment()
        {
        }

        public DialogFragment(IntPtr aHandle, JniHandleOwnership aTransfer) : base(aHandle, aTransfer)
        {
        }

        public Dialog Dialog { get; private set; }
        public bool Cancelable { get; set; } = true;
        public bool ShowsDialog { get; set; } = true;

        /// <summary>
        /// The style and theme are ignored in this stub. On Android they set the dialog's frame and
        /// the theme OnCreateDialog uses.
        /// </summary>
        public void SetStyle(int aStyle, int aTheme)
        {
        }

        public virtual Dialog OnCreateDialog(Bundle aSavedInstanceState) => new Dialog(Activity);

        public override void OnActivityCreated(Bundle aSavedInstanceState)
        {
            base.OnActivityCreated(aSavedInstanceState);
            Dialog = OnCreateDialog(aSavedInstanceState);
            if (View != null)
            {
                Dialog.SetContentView(View);
            }
            Dialog.SetCancelable(Cancelable);
            Dialog.DismissEvent += (s, e) => OnDismiss(Dialog);
        }

        public override void OnStart()
        {
            base.OnStart();
            Dialog?.Show();
        }

        public virtual void Show(FragmentManager aManager, string aTag)
        {
            aManager.BeginTransaction().Add(this, aTag).Commit();
            // Android's Show only commits, so the fragment is added later on the UI thread. This
            // stub runs the transaction at once.
            aManager.ExecutePendingTransactions();
        }

        /// <summary>Closes the dialog and removes the fragment.</summary>
        public virtual void Dismiss()
        {
            var dialog = Dialog;
            Dialog = null;
            dialog?.Dismiss();
            if (FragmentManager != null && IsAdded)
            {
                FragmentManager.BeginTransaction().Remove(this).CommitAllowingStateLoss();
            }
        }

        public virtual void OnDismiss(IDialogInterface aDialog)
        {
            if (Dialog != null)
            {
                Dismiss();
            }
        }

        public virtual void OnCancel(IDialogInterface aDialog)
        {
        }
    }

    /// <summary>An activity that hosts support fragments and passes its lifecycle on to them.</summary>
    public class FragmentActivity : Android.App.Activity
    {
        private FragmentManager iSupportFragmentManager;

        public FragmentActivity()
        {
        }

        public FragmentActivity(IntPtr aHandle, JniHandleOwnership aTransfer) : base(aHandle, aTransfer)
        {
        }

        public FragmentManager SupportFragmentManager => iSupportFragmentManager ?? (iSupportFragmentManager = new FragmentManager(this, null));

        protected override void OnCreate(Bundle aSavedInstanceState)
        {
            base.OnCreate(aSavedInstanceState);
            SupportFragmentManager.MoveTo(FragmentManager.State.Created);
        }

        protected override void OnStart()
        {
            base.OnStart();
            SupportFragmentManager.MoveTo(FragmentManager.State.Started);
        }

        protected override void OnResume()
        {
            base.OnResume();
            SupportFragmentManager.MoveTo(FragmentManager.State.Resumed);
        }

        protected override void OnPause()
        {
            SupportFragmentManager.MoveTo(FragmentManager.State.Started);
            base.OnPause();
        }

        protected override void OnStop()
        {
            SupportFragmentManager.MoveTo(FragmentManager.State.Created);
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            SupportFragmentManager.MoveTo(FragmentManager.State.None);
            base.OnDestroy();
        }

        /// <summary>Back pops the fragment back stack first, then finishes the activity.</summary>
        public override void OnBackPressed()
        {
            if (!SupportFragmentManager.PopBackStackImmediate())
            {
                base.OnBackPressed();
            }
        }

        public void SupportInvalidateOptionsMenu() => InvalidateOptionsMenu();
    }

    /// <summary>
    /// Runs the fragments of an activity (or of a parent fragment's view): transactions, the back stack,
    /// and moving each added fragment to the host's lifecycle state.
    /// </summary>
    public class FragmentManager : Java.Lang.Object
    {
        public const int PopBackStackInclusive = 1;
        private readonly List<Fragment> iAdded = new List<Fragment>();
        private readonly List<FragmentTransaction> iPending = new List<FragmentTransaction>();
        private readonly List<FragmentTransaction> iBackStack = new List<FragmentTransaction>();
        private State iState;

        internal enum State
        {
            None,
            Created,
            Started,
            Resumed,
        }

        internal FragmentManager(FragmentActivity aActivity, Fragment aParent)
        {
            Activity = aActivity;
            Parent = aParent;
            iState = aParent?.iState ?? State.None;
        }

        internal FragmentActivity Activity { get; }
        internal Fragment Parent { get; }

        /// <summary>The added fragments, in the order they were added.</summary>
        public IList<Fragment> Fragments => iAdded.ToList();
        public int BackStackEntryCount => iBackStack.Count;

        public IBackStackEntry GetBackStackEntryAt(int aIndex) => iBackStack[aIndex];
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
        public Fragment FindFragmentById(int aId) => iAdded.LastOrDefault(f => f.Id == aId);
        public Fragment FindFragmentByTag(string aTag) => iAdded.LastOrDefault(f => f.Tag == aTag);

        internal void Enqueue(FragmentTransaction aTransaction)
        {
            lock (iPending)
            {
                iPending.Add(aTransaction);
            }
            new Handler(Looper.MainLooper).Post(() => ExecutePendingTransactions());
        }

        /// <summary>Runs the committed transactions now, on the UI thread.</summary>
        public bool ExecutePendingTransactions()
        {
            return Looper.OnUiThread(() =>
            {
                var ran = false;
                while (true)
                {
                    FragmentTransaction next;
                    lock (iPending)
                    {
                        if (iPending.Count == 0)
                        {
                            return ran;
                        }
                        next = iPending[0];
                        iPending.RemoveAt(0);
                    }
                    next.Run(this, false);
                    if (next.Name != null || next.OnBackStack)
                    {
                        iBackStack.Add(next);
                    }
                    ran = true;
                }
            });
        }

        public void PopBackStack() => new Handler(Looper.MainLooper).Post(() => PopBackStackImmediate());

        public bool PopBackStackImmediate() => Pop(iBackStack.Count - 1);

        /// <summary>Pops back to the named entry (and it too with PopBackStackInclusive).</summary>
        public bool PopBackStackImmediate(string aName, int aFlags)
        {
            var index = iBackStack.FindLastIndex(t => t.Name == aName);
            return index >= 0 && Pop((aFlags & PopBackStackInclusive) != 0 ? index : index + 1);
        }

        private bool Pop(int aDownTo)
        {
            return Looper.OnUiThread(() =>
            {
                ExecutePendingTransactions();
                if (aDownTo < 0 || aDownTo >= iBackStack.Count)
                {
                    return false;
                }
                for (int i = iBackStack.Count - 1; i >= aDownTo; i--)
                {
                    var transaction = iBackStack[i];
                    iBackStack.RemoveAt(i);
                    transaction.Run(this, true);
                }
                return true;
            });
        }

        internal void AddFragment(Fragment aFragment, int aContainerId, string aTag)
        {
            aFragment.FragmentManager = this;
            aFragment.Id = aContainerId;
            aFragment.Tag = aTag ?? aFragment.Tag;
            iAdded.Add(aFragment);
            aFragment.MoveTo(iState, Container(aContainerId));
        }

        internal void RemoveFragment(Fragment aFragment)
        {
            if (iAdded.Remove(aFragment))
            {
                aFragment.MoveTo(State.None, null);
            }
        }

        internal IEnumerable<Fragment> InContainer(int aContainerId) => iAdded.Where(f => f.Id == aContainerId).ToList();

        private ViewGroup Container(int aContainerId)
        {
            if (aContainerId == 0)
            {
                return null;
            }
            var view = Parent != null ? Parent.View?.FindViewById(aContainerId) : Activity.FindViewById(aContainerId);
            return view as ViewGroup ?? throw new ArgumentException("No view found for container id 0x" + aContainerId.ToString("x"));
        }

        internal void MoveTo(State aState)
        {
            iState = aState;
            foreach (var fragment in iAdded.ToList())
            {
                fragment.MoveTo(aState, aState == State.None ? null : Container(fragment.Id));
            }
        }

        public interface IBackStackEntry : IJavaObject
        {
            string Name { get; }
        }
    }

    /// <summary>A set of fragment changes; Commit queues it on the UI thread.</summary>
    public class FragmentTransaction : Java.Lang.Object, FragmentManager.IBackStackEntry
    {
        public const int TransitNone = 0;
        public const int TransitFragmentOpen = 4097;
        public const int TransitFragmentClose = 8194;
        private readonly FragmentManager iManager;
        private readonly List<Op> iOps = new List<Op>();

        private class Op
        {
            public char Kind;
            public int ContainerId;
            public Fragment Fragment;
            public string Tag;
            public List<Fragment> Replaced = new List<Fragment>();
        }

        internal FragmentTransaction(FragmentManager aManager)
        {
            iManager = aManager;
        }

        public string Name { get; private set; }
        internal bool OnBackStack { get; private set; }
        public int Transition { get; private set; }

        public FragmentTransaction Add(int aContainerId, Fragment aFragment) => Add(aContainerId, aFragment, null);
        public FragmentTransaction Add(Fragment aFragment, string aTag) => Add(0, aFragment, aTag);
        public FragmentTransaction Add(int aContainerId, Fragment aFragment, string aTag) => With('a', aContainerId, aFragment, aTag);
        public FragmentTransaction Replace(int aContainerId, Fragment aFragment) => Replace(aContainerId, aFragment, null);
        public FragmentTransaction Replace(int aContainerId, Fragment aFragment, string aTag) => With('r', aContainerId, aFragment, aTag);
        public FragmentTransaction Remove(Fragment aFragment) => With('d', aFragment.Id, aFragment, null);

        public FragmentTransaction AddToBackStack(string aName)
        {
            Name = aName;
            OnBackStack = true;
            return this;
        }

        /// <summary>
        /// The animations are ignored in this stub, so fragments change without them. Android plays
        /// them.
        /// </summary>
        public FragmentTransaction SetCustomAnimations(int aEnter, int aExit) => this;
        public FragmentTransaction SetCustomAnimations(int aEnter, int aExit, int aPopEnter, int aPopExit) => this;

        public FragmentTransaction SetTransition(int aTransit)
        {
            Transition = aTransit;
            return this;
        }

        public int Commit()
        {
            iManager.Enqueue(this);
            // This stub always returns 0 and lets the same transaction be committed again. Android
            // returns the back stack entry's id, or a negative number when the transaction is not
            // on the back stack, and throws on a second commit.
            return 0;
        }

        public int CommitAllowingStateLoss() => Commit();

        public void CommitNow()
        {
            Commit();
            // Android's CommitNow runs only this transaction and refuses one added to the back
            // stack. This stub runs every pending transaction and still puts back stack entries on
            // the stack.
            iManager.ExecutePendingTransactions();
        }

        private FragmentTransaction With(char aKind, int aContainerId, Fragment aFragment, string aTag)
        {
            iOps.Add(new Op { Kind = aKind, ContainerId = aContainerId, Fragment = aFragment, Tag = aTag });
            return this;
        }

        /// <summary>Applies the changes, or (popping the back stack) undoes them in reverse.</summary>
        internal void Run(FragmentManager aManager, bool aUndo)
        {
            foreach (var op in aUndo ? Enumerable.Reverse(iOps) : iOps)
            {
                if (op.Kind == 'd' ^ aUndo)
                {
                    aManager.RemoveFragment(op.Fragment);
                    if (aUndo)
                    {
                        op.Replaced.ForEach(f => aManager.AddFragment(f, op.ContainerId, f.Tag));
                    }
                    continue;
                }
                if (op.Kind == 'r')
                {
                    op.Replaced = aManager.InContainer(op.ContainerId).Where(f => f != op.Fragment).ToList();
                    op.Replaced.ForEach(aManager.RemoveFragment);
                }
                if (!aManager.Fragments.Contains(op.Fragment))
                {
                    aManager.AddFragment(op.Fragment, op.ContainerId, op.Tag ?? op.Fragment.Tag);
                }
            }
        }
    }

    /// <summary>
    /// Pages of fragments for a ViewPager: each page's fragment is made by GetItem when the pager shows it,
    /// and added with no tag, as Android's adapter adds it.
    /// </summary>
    public abstract class FragmentStatePagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        private readonly FragmentManager iManager;

        protected FragmentStatePagerAdapter(FragmentManager aManager)
        {
            iManager = aManager;
        }

        protected FragmentStatePagerAdapter(IntPtr aHandle, JniHandleOwnership aTransfer)
        {
        }

        public abstract Fragment GetItem(int aPosition);

        /// <summary>Shows the page's fragment in the pager, in place of the page shown before.</summary>
        public override Java.Lang.Object InstantiateItem(ViewGroup aContainer, int aPosition)
        {
            var fragment = GetItem(aPosition);
            // Android's adapter adds each page's fragment to the container and keeps neighbouring
            // pages and their saved state. This stub replaces the container's fragments, so the
            // container holds one page fragment at a time.
            iManager.BeginTransaction().Replace(aContainer.Id, fragment).CommitNow();
            return fragment;
        }
    }
}

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }

        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int aPosition) => null;

        /// <summary>
        /// Empty in this stub, so the pager is not told to rebuild its pages. Android's version
        /// tells it.
        /// </summary>
        public virtual void NotifyDataSetChanged()
        {
        }

        /// <summary>Makes the page at aPosition in the pager (aContainer).</summary>
        public abstract Java.Lang.Object InstantiateItem(Android.Views.ViewGroup aContainer, int aPosition);
    }

    /// <summary>
    /// Pages a run can flip: CurrentItem shows its page and tells the listeners. As on Android, the pager
    /// makes no page before its first layout, which the window's layout pass gives it once it is in an
    /// activity's or dialog's window; after that a new adapter or current item shows its page at once.
    /// </summary>
    public class ViewPager : Android.Views.ViewGroup
    {
        private readonly List<IOnPageChangeListener> iListeners = new List<IOnPageChangeListener>();
        private PagerAdapter iAdapter;
        private int iCurrentItem;
        private bool iFirstLayout = true;

        public ViewPager(Context aContext) : base(aContext) { }
        public ViewPager(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }

        /// <summary>
        /// Only stored in this stub, so no pages beside the current one are made. Android keeps
        /// that many neighbouring pages.
        /// </summary>
        public int OffscreenPageLimit { get; set; } = 1;

        public PagerAdapter Adapter
        {
            get => iAdapter;
            set
            {
                iAdapter = value;
                iCurrentItem = 0;
                if (iFirstLayout)
                {
                    RequestFirstLayout();
                }
                else
                {
                    Populate();
                }
            }
        }

        public int CurrentItem
        {
            get => iCurrentItem;
            set => SetCurrentItem(value, false);
        }

        public void SetCurrentItem(int aItem, bool aSmoothScroll)
        {
            // Out-of-range items are ignored here. Android clamps them to the first or last page.
            if (iAdapter == null || aItem == iCurrentItem || aItem < 0 || aItem >= iAdapter.Count)
            {
                return;
            }
            iCurrentItem = aItem;
            if (!iFirstLayout)
            {
                Populate();
            }
            foreach (var listener in iListeners.ToList())
            {
                // Only OnPageSelected is sent in this stub. Android also reports scrolling and
                // scroll state changes to the listeners.
                listener.OnPageSelected(aItem);
            }
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            RequestFirstLayout();
        }

        /// <summary>The window's layout pass runs after the UI thread's current work, if the pager is in a window then.</summary>
        private void RequestFirstLayout() => Post(() =>
        {
            if (iFirstLayout && IsAttachedToWindow)
            {
                iFirstLayout = false;
                Populate();
            }
        });

        private void Populate()
        {
            if (iAdapter?.Count > 0)
            {
                iAdapter.InstantiateItem(this, iCurrentItem);
            }
        }

        public void AddOnPageChangeListener(IOnPageChangeListener aListener) => iListeners.Add(aListener);

        public interface IOnPageChangeListener : IJavaObject
        {
            void OnPageScrollStateChanged(int aState);
            void OnPageScrolled(int aPosition, float aPositionOffset, int aPositionOffsetPixels);
            void OnPageSelected(int aPosition);
        }
    }
}

namespace Android.Support.V4.Widget
{
    /// <summary>A layout with a side drawer; opening and closing tell the listeners.</summary>
    public class DrawerLayout : Android.Views.ViewGroup
    {
        private readonly List<IDrawerListener> iListeners = new List<IDrawerListener>();
        /// <summary>
        /// One flag stands for every drawer, and opening or closing takes effect at once.
        /// OnDrawerSlide and OnDrawerStateChanged are not sent. Android tracks each drawer and
        /// slides it.
        /// </summary>
        private bool iOpen;

        public DrawerLayout(Context aContext) : base(aContext) { }
        public DrawerLayout(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }

        public void AddDrawerListener(IDrawerListener aListener) => iListeners.Add(aListener);
        public bool IsDrawerOpen(int aGravity) => iOpen;
        public bool IsDrawerOpen(Android.Views.View aDrawer) => iOpen;
        public void OpenDrawer(int aGravity) => Set(true);
        public void OpenDrawer(Android.Views.View aDrawer) => Set(true);
        public void CloseDrawer(int aGravity) => Set(false);
        public void CloseDrawer(Android.Views.View aDrawer) => Set(false);
        public void CloseDrawers() => Set(false);

        private void Set(bool aOpen)
        {
            if (iOpen == aOpen)
            {
                return;
            }
            iOpen = aOpen;
            // The view passed to listeners is the second child, or the layout itself. On Android
            // it is the drawer view for the given gravity.
            var drawer = ChildCount > 1 ? GetChildAt(1) : this;
            foreach (var listener in iListeners.ToList())
            {
                if (aOpen)
                {
                    listener.OnDrawerOpened(drawer);
                }
                else
                {
                    listener.OnDrawerClosed(drawer);
                }
            }
        }

        public interface IDrawerListener : IJavaObject
        {
            void OnDrawerClosed(Android.Views.View aDrawerView);
            void OnDrawerOpened(Android.Views.View aDrawerView);
            void OnDrawerSlide(Android.Views.View aDrawerView, float aSlideOffset);
            void OnDrawerStateChanged(int aNewState);
        }
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Drawable GetDrawable(Context aContext, int aId) => aContext.Resources.GetDrawable(aId);

        /// <summary>A colour from the values files ("#RRGGBB" or "#AARRGGBB").</summary>
        public static int GetColor(Context aContext, int aId)
        {
            var hex = ResourceIdManager.ValueOf(aId).TrimStart('#');
            var value = Convert.ToUInt32(hex, 16);
            return unchecked((int)(hex.Length <= 6 ? value | 0xff000000 : value));
        }
    }
}

namespace Android.Support.V7.App
{
    public class ActionBar : Java.Lang.Object
    {
        public string Title { get; set; }
        public bool DisplayHomeAsUpEnabled { get; private set; }
        public void SetDisplayHomeAsUpEnabled(bool aValue) => DisplayHomeAsUpEnabled = aValue;
        /// <summary>
        /// These display settings are ignored by this stub.
        /// </summary>
        public void SetHomeButtonEnabled(bool aValue) { }
        public void SetDisplayShowHomeEnabled(bool aValue) { }
        public void SetDisplayShowTitleEnabled(bool aValue) { }
    }

    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        public AppCompatActivity()
        {
        }

        public AppCompatActivity(IntPtr aHandle, JniHandleOwnership aTransfer) : base(aHandle, aTransfer)
        {
        }

        public ActionBar SupportActionBar { get; private set; }

        /// <summary>Makes the toolbar the action bar: a tap on its navigation button selects the Home item, as on Android.</summary>
        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar aToolbar)
        {
            // The toolbar's title is copied only once here. On Android the action bar works
            // through the toolbar, so a later title change on either one shows in both.
            SupportActionBar = new ActionBar { Title = aToolbar?.Title };
            if (aToolbar != null)
            {
                aToolbar.HomeClick = () => OnOptionsItemSelected(new Android.Views.MenuItem(Android.Resource.Id.Home, aToolbar.Title));
            }
        }
    }

    /// <summary>The drawer's hamburger button: Home in the options menu toggles the drawer.</summary>
    public class ActionBarDrawerToggle : Java.Lang.Object, Android.Support.V4.Widget.DrawerLayout.IDrawerListener
    {
        private readonly Android.Support.V4.Widget.DrawerLayout iDrawer;

        public ActionBarDrawerToggle(Android.App.Activity aActivity, Android.Support.V4.Widget.DrawerLayout aDrawer, int aOpenRes, int aCloseRes)
        {
            iDrawer = aDrawer;
        }

        /// <summary>
        /// The toolbar is ignored here. Android's toggle sets the toolbar's navigation click to
        /// open and close the drawer while the drawer indicator is enabled.
        /// </summary>
        public ActionBarDrawerToggle(Android.App.Activity aActivity, Android.Support.V4.Widget.DrawerLayout aDrawer, Android.Support.V7.Widget.Toolbar aToolbar, int aOpenRes, int aCloseRes)
            : this(aActivity, aDrawer, aOpenRes, aCloseRes)
        {
        }

        public bool DrawerIndicatorEnabled { get; set; } = true;

        public virtual void OnDrawerClosed(Android.Views.View aDrawerView) { }
        public virtual void OnDrawerOpened(Android.Views.View aDrawerView) { }
        public virtual void OnDrawerSlide(Android.Views.View aDrawerView, float aSlideOffset) { }
        public virtual void OnDrawerStateChanged(int aNewState) { }
        /// <summary>
        /// SyncState and OnConfigurationChanged do nothing in this stub. Android's versions update
        /// the drawer indicator to match the drawer.
        /// </summary>
        public void SyncState() { }
        public void OnConfigurationChanged(Android.Content.Res.Configuration aNewConfig) { }

        public bool OnOptionsItemSelected(IMenuItem aItem)
        {
            if (aItem?.ItemId != Android.Resource.Id.Home || !DrawerIndicatorEnabled)
            {
                return false;
            }
            if (iDrawer.IsDrawerOpen(0))
            {
                iDrawer.CloseDrawers();
            }
            else
            {
                iDrawer.OpenDrawer(0);
            }
            return true;
        }
    }
}

namespace Android.Support.V7.Widget
{
    /// <summary>
    /// An app bar; NavigationClick is a tap on its navigation button. As on Android, a NavigationClick
    /// handler takes the place of the action bar's listener (HomeClick), which SetSupportActionBar sets.
    /// </summary>
    public class Toolbar : Android.Views.ViewGroup
    {
        public Toolbar(Context aContext) : base(aContext) { }
        public Toolbar(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }

        public string Title { get; set; }
        public event EventHandler<NavigationClickEventArgs> NavigationClick;
        internal Action HomeClick { get; set; }

        public void PerformNavigationClick()
        {
            if (NavigationClick != null)
            {
                NavigationClick(this, new NavigationClickEventArgs());
            }
            else
            {
                HomeClick?.Invoke();
            }
        }

        public class NavigationClickEventArgs : EventArgs
        {
        }
    }

    public class RecyclerView : Android.Views.ViewGroup
    {
        public RecyclerView(Context aContext) : base(aContext) { }
        public RecyclerView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
        public RecyclerView(Context aContext, IAttributeSet aAttrs, int aDefStyleAttr) : base(aContext, aAttrs, aDefStyleAttr) { }
        /// <summary>
        /// This stub has no adapter, layout manager or items, unlike Android's RecyclerView.
        /// </summary>
        public RecyclerView(IntPtr aHandle, JniHandleOwnership aTransfer) : base(aHandle, aTransfer) { }
    }
}

namespace Android.Support.Design.Widget
{
    /// <summary>
    /// Tabs over a ViewPager. SetupWithViewPager makes a tab per page, titled by the pager's adapter, each
    /// with a tab view (its title) as a child. Selecting a tab (Tab.Select, or a tap on its view) shows its
    /// page in the pager, which tells the pager's listeners; a page the pager turns to selects its tab.
    /// </summary>
    public class TabLayout : Android.Views.ViewGroup
    {
        private readonly List<Tab> iTabs = new List<Tab>();
        private PageListener iPageListener;
        private Tab iSelected;

        public TabLayout(Context aContext) : base(aContext) { }
        public TabLayout(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }

        public Android.Support.V4.View.ViewPager ViewPager { get; private set; }
        public int TabCount => iTabs.Count;
        public int SelectedTabPosition => iSelected?.Position ?? -1;

        public Tab GetTabAt(int aIndex) => aIndex >= 0 && aIndex < iTabs.Count ? iTabs[aIndex] : null;

        public void SetupWithViewPager(Android.Support.V4.View.ViewPager aViewPager)
        {
            if (aViewPager != ViewPager && aViewPager != null)
            {
                aViewPager.AddOnPageChangeListener(iPageListener = iPageListener ?? new PageListener(this));
            }
            ViewPager = aViewPager;
            iTabs.Clear();
            iSelected = null;
            RemoveAllViews();
            var adapter = aViewPager?.Adapter;
            for (int i = 0; i < (adapter?.Count ?? 0); i++)
            {
                var tab = new Tab(this, i, adapter.GetPageTitleFormatted(i)?.ToString());
                iTabs.Add(tab);
                AddView(tab.View);
            }
            GetTabAt(aViewPager?.CurrentItem ?? 0)?.Select();
        }

        private void SelectTab(Tab aTab)
        {
            if (aTab == iSelected)
            {
                return;
            }
            iSelected = aTab;
            iTabs.ForEach(t => t.View.Selected = t == aTab);
            ViewPager?.SetCurrentItem(aTab.Position, true);
        }

        /// <summary>A tab: its title, its place, and its view, whose tap selects it.</summary>
        public sealed class Tab : Java.Lang.Object
        {
            private readonly TabLayout iParent;

            internal Tab(TabLayout aParent, int aPosition, string aText)
            {
                iParent = aParent;
                Position = aPosition;
                Text = aText;
                View = new Android.Widget.TextView(aParent.Context) { Text = aText };
                View.Click += (s, e) => Select();
            }

            public int Position { get; }
            public string Text { get; }
            internal Android.Widget.TextView View { get; }
            public bool IsSelected => iParent.iSelected == this;

            public void Select() => iParent.SelectTab(this);
        }

        private class PageListener : Java.Lang.Object, Android.Support.V4.View.ViewPager.IOnPageChangeListener
        {
            private readonly TabLayout iLayout;

            public PageListener(TabLayout aLayout) { iLayout = aLayout; }

            public void OnPageScrollStateChanged(int aState) { }
            public void OnPageScrolled(int aPosition, float aPositionOffset, int aPositionOffsetPixels) { }
            public void OnPageSelected(int aPosition) => iLayout.GetTabAt(aPosition)?.Select();
        }
    }
}
