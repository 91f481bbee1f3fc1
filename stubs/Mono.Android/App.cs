// Stand-in for Android.App: Activity and Application with the host's part (starting an activity from an
// Intent and running its lifecycle on the UI thread, finishing and going back), dialogs and the manifest
// attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    /// <summary>
    /// A screen. Start (the host's part, reached through Context.StartActivity) creates it from the intent's
    /// type and runs OnCreate, OnStart, OnResume and the options menu on the UI thread, pausing and stopping
    /// the one below; Finish runs OnPause, OnStop, OnDestroy and resumes the one below.
    /// </summary>
    public class Activity : Context
    {
        private static readonly List<Activity> iStack = new List<Activity>();
        private LayoutInflater iLayoutInflater;
        private MenuInflater iMenuInflater;

        public Activity()
        {
        }

        public Activity(IntPtr aHandle, JniHandleOwnership aTransfer) : base(aHandle, aTransfer)
        {
        }

        /// <summary>The running activities, bottom first.</summary>
        public static IReadOnlyList<Activity> Running
        {
            get { lock (iStack) { return iStack.ToList(); } }
        }

        public Intent Intent { get; set; }
        public Window Window { get; private set; }
        public Application Application => Application.Context as Application;
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed { get; private set; }
        public bool IsResumed { get; private set; }
        public string Title { get; set; }
        public IMenu OptionsMenu { get; private set; }
        public LayoutInflater LayoutInflater => iLayoutInflater ?? (iLayoutInflater = new LayoutInflater(this));
        public MenuInflater MenuInflater => iMenuInflater ?? (iMenuInflater = new MenuInflater(this));

        /// <summary>The host's part: creates the intent's activity and runs it up to resumed.</summary>
        public static Activity Start(Context aFrom, Intent aIntent)
        {
            return Looper.OnUiThread(() =>
            {
                var below = Running.LastOrDefault();
                var activity = (Activity)Activator.CreateInstance(aIntent.ComponentType);
                activity.Intent = aIntent;
                below?.Pause();
                lock (iStack)
                {
                    iStack.Add(activity);
                }
                activity.Window = new Window(activity);
                activity.OnCreate(null);
                activity.OnPostCreate(null);
                activity.StartAndResume();
                if (below != null)
                {
                    below.OnStop();
                    Callbacks(c => c.OnActivityStopped(below));
                    if (below.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                    {
                        below.Finish();
                    }
                }
                return activity;
            });
        }

        private void StartAndResume()
        {
            OnStart();
            Callbacks(c => c.OnActivityStarted(this));
            OnResume();
            IsResumed = true;
            Callbacks(c => c.OnActivityResumed(this));
            InvalidateOptionsMenu();
        }

        private void Pause()
        {
            if (IsResumed)
            {
                IsResumed = false;
                OnPause();
                Callbacks(c => c.OnActivityPaused(this));
            }
        }

        private static void Callbacks(Action<Application.IActivityLifecycleCallbacks> aCall)
        {
            foreach (var callbacks in (Application.Context as Application)?.LifecycleCallbacks ?? Enumerable.Empty<Application.IActivityLifecycleCallbacks>())
            {
                aCall(callbacks);
            }
        }

        /// <summary>Closes this activity; if it is on top, the one below comes back.</summary>
        public virtual void Finish()
        {
            Looper.MainLooper.Send(() =>
            {
                if (IsFinishing)
                {
                    return;
                }
                IsFinishing = true;
                Pause();
                Activity below;
                lock (iStack)
                {
                    var top = iStack.LastOrDefault() == this;
                    iStack.Remove(this);
                    below = top ? iStack.LastOrDefault() : null;
                }
                if (below != null)
                {
                    below.OnRestart();
                    below.StartAndResume();
                }
                OnStop();
                Callbacks(c => c.OnActivityStopped(this));
                OnDestroy();
                IsDestroyed = true;
                Callbacks(c => c.OnActivityDestroyed(this));
            });
        }

        /// <summary>
        /// The back key, as a run presses it, handed out as Android does: a dialog showing over this activity
        /// takes it first, and is cancelled if it is cancelable; else a focusable popup showing over it is
        /// dismissed; else its action mode is finished; with none, OnBackPressed runs.
        /// </summary>
        public void PressBack() => Looper.MainLooper.Send(() =>
        {
            Dialog dialog;
            PopupWindow popup;
            ActionMode mode;
            lock (Dialog.Shown)
            {
                dialog = Dialog.Shown.LastOrDefault(d => d.IsShowing && d.Context == this);
            }
            lock (PopupWindow.Shown)
            {
                popup = PopupWindow.Shown.LastOrDefault(p => p.IsShowing && p.Focusable && p.Parent.Context == this);
            }
            lock (ActionMode.Shown)
            {
                mode = ActionMode.Shown.LastOrDefault(m => m.Context == this);
            }
            if (dialog != null)
            {
                if (dialog.Cancelable)
                {
                    dialog.Cancel();
                }
            }
            else if (popup != null)
            {
                popup.Dismiss();
            }
            else if (mode != null)
            {
                mode.Finish();
            }
            else
            {
                // This stub never calls OnKeyDown first. In Android, the back key reaches the
                // activity's onKeyDown before onBackPressed runs, and overriding onKeyDown can
                // stop onBackPressed from running.
                OnBackPressed();
            }
        });

        public virtual void OnBackPressed() => Finish();

        /// <summary>Tells the application's lifecycle callbacks, as Android's Activity.onCreate does.</summary>
        protected virtual void OnCreate(Bundle aSavedInstanceState)
        {
            Callbacks(c => c.OnActivityCreated(this, aSavedInstanceState));
        }

        protected virtual void OnPostCreate(Bundle aSavedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        /// <summary>
        /// This is never called here, because Start always creates a new instance and ignores the
        /// LaunchMode in the manifest entry. Android reuses an existing instance for singleTop and
        /// singleTask launches and passes the new intent to onNewIntent.
        /// </summary>
        protected virtual void OnNewIntent(Intent aIntent)
        {
        }

        /// <summary>
        /// This is never called here, so OnActivitySaveInstanceState never fires either. Android
        /// calls onSaveInstanceState around the time an activity stops, so that its state can be
        /// restored later.
        /// </summary>
        protected virtual void OnSaveInstanceState(Bundle aOutState)
        {
        }

        /// <summary>
        /// This is never called here. Android calls onConfigurationChanged for each change the
        /// activity lists in ConfigurationChanges.
        /// </summary>
        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration aNewConfig)
        {
        }

        public virtual bool OnCreateOptionsMenu(IMenu aMenu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu aMenu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem aItem) => false;
        public virtual bool OnKeyDown(Keycode aKeyCode, KeyEvent aEvent) => false;

        /// <summary>Builds the options menu anew through OnCreateOptionsMenu and OnPrepareOptionsMenu.</summary>
        public virtual void InvalidateOptionsMenu()
        {
            var menu = new Menu(this);
            if (OnCreateOptionsMenu(menu))
            {
                // The result of OnPrepareOptionsMenu is ignored, so the menu is kept even when it
                // returns false. Android does not show the menu in that case.
                OnPrepareOptionsMenu(menu);
                OptionsMenu = menu;
            }
        }

        /// <summary>A tap on an item of the options menu, as a run makes it; a hidden item does not show, so a tap on it does nothing.</summary>
        public bool ClickOptionsItem(int aItemId) => OptionsMenu?.FindItem(aItemId) is IMenuItem item && item.IsVisible && OnOptionsItemSelected(item);

        public virtual void SetContentView(int aLayoutResId)
        {
            Window.Content.RemoveAllViews();
            LayoutInflater.Inflate(aLayoutResId, Window.Content, true);
        }

        public virtual void SetContentView(View aView)
        {
            Window.Content.RemoveAllViews();
            Window.Content.AddView(aView);
        }

        public View FindViewById(int aId) => Window?.DecorView.FindViewById(aId);
        public T FindViewById<T>(int aId) where T : View => FindViewById(aId) as T;

        public override Java.Lang.Object GetSystemService(string aName) =>
            aName == LayoutInflaterService ? LayoutInflater : base.GetSystemService(aName);

        public View CurrentFocus => Window?.DecorView.FindFocus();

        public void OverridePendingTransition(int aEnterAnim, int aExitAnim)
        {
        }

        /// <summary>
        /// The action is always posted to the queue. Android's runOnUiThread runs it at once when
        /// called on the UI thread.
        /// </summary>
        public void RunOnUiThread(Action aAction) => new Handler(Looper.MainLooper).Post(aAction);

        /// <summary>
        /// The request code is dropped and no result ever comes back. Android delivers the started
        /// activity's result to onActivityResult with that request code.
        /// </summary>
        public virtual void StartActivityForResult(Intent aIntent, int aRequestCode) => StartActivity(aIntent);
    }

    /// <summary>The app object. Launch (the host's part) creates it once and runs OnCreate.</summary>
    public class Application : Context
    {
        internal readonly List<IActivityLifecycleCallbacks> LifecycleCallbacks = new List<IActivityLifecycleCallbacks>();

        public Application()
        {
        }

        public Application(IntPtr aHandle, JniHandleOwnership aTransfer) : base(aHandle, aTransfer)
        {
        }

        /// <summary>The running application (Android's application context).</summary>
        public static Context Context { get; private set; }

        public override Context ApplicationContext => this;

        /// <summary>The host's part: creates the application of that type, on the UI thread, and runs OnCreate.</summary>
        public static Application Launch(Type aApplicationType)
        {
            return Looper.OnUiThread(() =>
            {
                var application = (Application)Activator.CreateInstance(aApplicationType);
                Context = application;
                application.OnCreate();
                return application;
            });
        }

        public virtual void OnCreate()
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks aCallbacks) => LifecycleCallbacks.Add(aCallbacks);

        public interface IActivityLifecycleCallbacks : IJavaObject
        {
            void OnActivityCreated(Activity aActivity, Bundle aSavedInstanceState);
            void OnActivityDestroyed(Activity aActivity);
            void OnActivityPaused(Activity aActivity);
            void OnActivityResumed(Activity aActivity);
            void OnActivitySaveInstanceState(Activity aActivity, Bundle aOutState);
            void OnActivityStarted(Activity aActivity);
            void OnActivityStopped(Activity aActivity);
        }
    }

    /// <summary>A window over an activity; Show and Dismiss record whether it is showing.</summary>
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        public Dialog(Context aContext)
        {
            Context = aContext;
            Window = new Window(aContext);
        }

        /// <summary>Every dialog a run has shown, in order.</summary>
        public static readonly List<Dialog> Shown = new List<Dialog>();

        public Context Context { get; }
        public Window Window { get; }
        public bool IsShowing { get; private set; }
        public bool Cancelable { get; private set; } = true;
        public event EventHandler DismissEvent;

        public void SetContentView(View aView)
        {
            Window.Content.RemoveAllViews();
            Window.Content.AddView(aView);
        }

        public View FindViewById(int aId) => Window.DecorView.FindViewById(aId);
        public void SetCancelable(bool aCancelable) => Cancelable = aCancelable;

        public void SetCanceledOnTouchOutside(bool aCancel)
        {
        }

        /// <summary>
        /// A second Show on a dialog that is already showing adds it to Shown again. Android's show
        /// does nothing more for a dialog that is already showing.
        /// </summary>
        public virtual void Show()
        {
            IsShowing = true;
            lock (Shown)
            {
                Shown.Add(this);
            }
        }

        public virtual void Dismiss()
        {
            if (IsShowing)
            {
                IsShowing = false;
                DismissEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// No cancel listener runs here, so cancelling is the same as dismissing. Android runs the
        /// cancel listener and then dismisses the dialog.
        /// </summary>
        public void Cancel() => Dismiss();
    }

    /// <summary>A dialog with a title, message, view and up to three buttons.</summary>
    public class AlertDialog : Dialog
    {
        private readonly Dictionary<int, (string, EventHandler<DialogClickEventArgs>)> iButtons = new Dictionary<int, (string, EventHandler<DialogClickEventArgs>)>();

        protected AlertDialog(Context aContext) : base(aContext)
        {
        }

        public string Title { get; private set; }
        public string Message { get; private set; }
        public View View { get; private set; }

        public string ButtonText(DialogButtonType aWhich) => iButtons.TryGetValue((int)aWhich, out var b) ? b.Item1 : null;

        /// <summary>A press on a button, as a run makes it: its handler runs and the dialog closes.</summary>
        public void Press(DialogButtonType aWhich)
        {
            iButtons[(int)aWhich].Item2?.Invoke(this, new DialogClickEventArgs((int)aWhich));
            Dismiss();
        }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog iDialog;

            public Builder(Context aContext)
            {
                iDialog = new AlertDialog(aContext);
            }

            public Builder(Context aContext, int aThemeResId) : this(aContext)
            {
            }

            public Builder SetTitle(string aTitle) { iDialog.Title = aTitle; return this; }
            public Builder SetTitle(int aResId) => SetTitle(iDialog.Context.GetString(aResId));
            public Builder SetMessage(string aMessage) { iDialog.Message = aMessage; return this; }
            public Builder SetMessage(int aResId) => SetMessage(iDialog.Context.GetString(aResId));
            public Builder SetView(View aView) { iDialog.View = aView; iDialog.SetContentView(aView); return this; }
            public Builder SetIcon(int aResId) => this;
            public Builder SetCancelable(bool aCancelable) { iDialog.SetCancelable(aCancelable); return this; }
            public Builder SetPositiveButton(string aText, EventHandler<DialogClickEventArgs> aHandler) => Button(DialogButtonType.Positive, aText, aHandler);
            public Builder SetPositiveButton(int aResId, EventHandler<DialogClickEventArgs> aHandler) => SetPositiveButton(iDialog.Context.GetString(aResId), aHandler);
            public Builder SetNegativeButton(string aText, EventHandler<DialogClickEventArgs> aHandler) => Button(DialogButtonType.Negative, aText, aHandler);
            public Builder SetNegativeButton(int aResId, EventHandler<DialogClickEventArgs> aHandler) => SetNegativeButton(iDialog.Context.GetString(aResId), aHandler);
            public Builder SetNeutralButton(string aText, EventHandler<DialogClickEventArgs> aHandler) => Button(DialogButtonType.Neutral, aText, aHandler);
            /// <summary>
            /// Every call returns the same dialog, and so does Show. Android's create builds a new
            /// dialog each time.
            /// </summary>
            public AlertDialog Create() => iDialog;

            public AlertDialog Show()
            {
                iDialog.Show();
                return iDialog;
            }

            private Builder Button(DialogButtonType aWhich, string aText, EventHandler<DialogClickEventArgs> aHandler)
            {
                iDialog.iButtons[(int)aWhich] = (aText, aHandler);
                return this;
            }
        }
    }

    public enum FragmentTransit
    {
        None = 0,
        FragmentOpen = 4097,
        FragmentClose = 8194,
        FragmentFade = 4099,
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3,
    }

    /// <summary>Manifest entry of an activity.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public bool Exported { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
        public UiOptions UiOptions { get; set; }
    }

    /// <summary>Manifest entry of the application.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Debuggable { get; set; }
        public bool LargeHeap { get; set; }
    }

    /// <summary>Manifest intent filter of an activity.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public string DataPathPrefix { get; set; }
    }
}
