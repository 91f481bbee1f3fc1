// Stand-in for Android.Content (Context, Intent, dialogs' interface), .Res and .PM.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Content
{
    /// <summary>The app's environment: resources, system services and starting activities.</summary>
    public class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string WifiService = "wifi";
        public const string LayoutInflaterService = "layout_inflater";
        private readonly Dictionary<string, Java.Lang.Object> iServices = new Dictionary<string, Java.Lang.Object>();

        public Context()
        {
        }

        public Context(IntPtr aHandle, JniHandleOwnership aTransfer) : base(aHandle, aTransfer)
        {
        }

        public virtual Context ApplicationContext => Android.App.Application.Context ?? this;
        public virtual Resources Resources => Resources.System;
        public virtual string PackageName => "uk.co.peldevio.kazoo";
        public virtual PackageManager PackageManager { get; } = new PackageManager();

        public string GetString(int aResId) => Resources.GetString(aResId);
        public string GetString(int aResId, params Java.Lang.Object[] aArgs) => Resources.GetString(aResId, aArgs);

        public TypedArray ObtainStyledAttributes(IAttributeSet aSet, int[] aAttrs) => new TypedArray(aSet, aAttrs);

        /// <summary>The service of that name: one instance a context (input method, wifi, layout inflater).</summary>
        public virtual Java.Lang.Object GetSystemService(string aName)
        {
            lock (iServices)
            {
                if (!iServices.TryGetValue(aName, out var service))
                {
                    service = aName == InputMethodService ? new Android.Views.InputMethods.InputMethodManager()
                        : aName == WifiService ? new Android.Net.Wifi.WifiManager()
                        : aName == LayoutInflaterService ? new Android.Views.LayoutInflater(this)
                        : (Java.Lang.Object)null;
                    iServices[aName] = service;
                }
                return service;
            }
        }

        /// <summary>
        /// Starts the activity the intent names (see Android.App.Activity.Start); an intent with only an
        /// action (e.g. view a URI) is recorded in StartedIntents, as no other app is here to take it.
        /// </summary>
        public virtual void StartActivity(Intent aIntent)
        {
            if (aIntent.ComponentType == null)
            {
                lock (StartedIntents)
                {
                    StartedIntents.Add(aIntent);
                }
                return;
            }
            Android.App.Activity.Start(this, aIntent);
        }

        public static readonly List<Intent> StartedIntents = new List<Intent>();
    }

    public class ContextWrapper : Context
    {
    }

    /// <summary>Thrown where no app takes an intent; the recording StartActivity here never throws it.</summary>
    public class ActivityNotFoundException : Java.Lang.Exception
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        ClearTop = 0x04000000,
        SingleTop = 0x20000000,
        NoHistory = 0x40000000,
    }

    /// <summary>What to start: an activity type, or an action on data; with its string extras.</summary>
    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        private readonly Dictionary<string, string> iExtras = new Dictionary<string, string>();

        public Intent()
        {
        }

        public Intent(string aAction)
        {
            Action = aAction;
        }

        public Intent(string aAction, Android.Net.Uri aUri) : this(aAction)
        {
            Data = aUri;
        }

        public Intent(Context aContext, Type aType)
        {
            ComponentType = aType;
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string DataString => Data?.ToString();
        public Type ComponentType { get; set; }
        public ActivityFlags Flags { get; set; }

        public Intent SetData(Android.Net.Uri aUri)
        {
            Data = aUri;
            return this;
        }

        public Intent AddFlags(ActivityFlags aFlags)
        {
            Flags |= aFlags;
            return this;
        }

        public Intent PutExtra(string aName, string aValue)
        {
            iExtras[aName] = aValue;
            return this;
        }

        public bool HasExtra(string aName) => iExtras.ContainsKey(aName);
        public string GetStringExtra(string aName) => iExtras.TryGetValue(aName, out var v) ? v : null;
    }

    public interface IDialogInterface : IJavaObject
    {
        void Dismiss();
        void Cancel();
    }

    public interface IDialogInterfaceOnClickListener : IJavaObject
    {
        void OnClick(IDialogInterface aDialog, int aWhich);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int aWhich)
        {
            Which = aWhich;
        }

        public int Which { get; }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    public enum UiOptions
    {
        None = 0,
        SplitActionBarWhenNarrow = 1,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        KeyboardHidden = 0x20,
        ScreenSize = 0x400,
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
    }

    /// <summary>The installed packages: none but the app itself.</summary>
    public class PackageManager : Java.Lang.Object
    {
        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string aName) : base(aName)
            {
            }
        }

        /// <summary>No store installed the app here.</summary>
        public string GetInstallerPackageName(string aPackageName) => null;

        public PackageInfo GetPackageInfo(string aPackageName, PackageInfoFlags aFlags)
        {
            if (aPackageName != Android.App.Application.Context?.PackageName)
            {
                throw new NameNotFoundException(aPackageName);
            }
            return new PackageInfo { PackageName = aPackageName, VersionName = "1.0" };
        }
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1,
    }
}

namespace Android.Content.Res
{
    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2,
    }

    [Flags]
    public enum ScreenLayout
    {
        SizeSmall = 1,
        SizeNormal = 2,
        SizeLarge = 3,
        SizeXlarge = 4,
        SizeMask = 15,
    }

    /// <summary>The device's configuration: a portrait phone unless a run sets otherwise.</summary>
    public class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; } = Orientation.Portrait;
        public ScreenLayout ScreenLayout { get; set; } = ScreenLayout.SizeNormal;
    }

    /// <summary>The app's resources, read through ResourceIdManager.</summary>
    public class Resources : Java.Lang.Object
    {
        public static readonly Resources System = new Resources();

        public Configuration Configuration { get; } = new Configuration();
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public string GetString(int aResId) => ResourceIdManager.ValueOf(aResId);
        public string GetString(int aResId, params Java.Lang.Object[] aArgs) => Java.Lang.String.Format(GetString(aResId), aArgs);
        public int GetInteger(int aResId) => int.Parse(ResourceIdManager.ValueOf(aResId));
        public float GetDimension(int aResId) => float.Parse(ResourceIdManager.ValueOf(aResId).TrimEnd('d', 'p', 's', 'x'), global::System.Globalization.CultureInfo.InvariantCulture) * DisplayMetrics.Density;
        public int GetDimensionPixelSize(int aResId) => (int)GetDimension(aResId);
        public Android.Graphics.Drawables.Drawable GetDrawable(int aResId) => new Android.Graphics.Drawables.Drawable { ResourceId = aResId };

        /// <summary>The id of a resource by kind and name, or 0.</summary>
        public int GetIdentifier(string aName, string aDefType, string aPackage) => ResourceIdManager.IdOf("@" + aDefType + "/" + aName);
    }

    /// <summary>
    /// The asked-for attributes of a layout element, by their index in the asked-for ids: an app attribute
    /// (registered as "attr/name") is the element's attribute of that name in the app's namespace
    /// (local:layout_header="@layout/header", xmlns:local="http://schemas.android.com/apk/res-auto").
    /// </summary>
    public class TypedArray : Java.Lang.Object
    {
        private const string kAppNs = "http://schemas.android.com/apk/res-auto";
        private readonly string[] iValues;

        public TypedArray(IAttributeSet aSet, int[] aAttrs)
        {
            iValues = new string[aAttrs.Length];
            for (int i = 0; i < aAttrs.Length; i++)
            {
                var name = ResourceIdManager.TryNameOf(aAttrs[i]);
                if (name != null && name.StartsWith("attr/"))
                {
                    iValues[i] = aSet?.GetAttributeValue(kAppNs, name.Substring("attr/".Length));
                }
            }
        }

        /// <summary>How many of the asked-for attributes the element has.</summary>
        public int IndexCount => iValues.Count(v => v != null);

        /// <summary>The index (in the asked-for ids) of the aAt-th attribute the element has.</summary>
        public int GetIndex(int aAt) => Enumerable.Range(0, iValues.Length).Where(i => iValues[i] != null).ElementAt(aAt);

        public string GetString(int aIndex) => Value(aIndex);
        public int GetInteger(int aIndex, int aDefault) => Value(aIndex) is string v ? int.Parse(v) : aDefault;
        public int GetDimensionPixelSize(int aIndex, int aDefault) => aDefault;
        public bool GetBoolean(int aIndex, bool aDefault) => Value(aIndex) is string v ? bool.Parse(v) : aDefault;

        /// <summary>The id a reference ("@layout/name") names; aDefault when the element has no such attribute.</summary>
        public int GetResourceId(int aIndex, int aDefault) => Value(aIndex) is string v && v.StartsWith("@") ? ResourceIdManager.IdOf(v) : aDefault;

        public int GetInt(int aIndex, int aDefault) => aDefault;

        public void Recycle()
        {
        }

        private string Value(int aIndex) => aIndex >= 0 && aIndex < iValues.Length ? iValues[aIndex] : null;
    }
}
