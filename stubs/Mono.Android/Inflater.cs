// Stand-in for Android.Views.LayoutInflater and Android.Util.IAttributeSet: reads a layout file registered
// with ResourceIdManager and builds the views it names, with their ids.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Util
{
    /// <summary>A layout element's attributes.</summary>
    public interface IAttributeSet : IJavaObject
    {
        int AttributeCount { get; }
        string GetAttributeName(int aIndex);
        string GetAttributeValue(int aIndex);
        string GetAttributeValue(string aNamespace, string aName);
    }
}

namespace Android.Views
{
    /// <summary>
    /// Builds a view tree from a layout file. An element's name is an Android widget's short name (TextView,
    /// LinearLayout ...), a fully qualified class name (case-insensitive, so Java-style lower-case
    /// namespaces match), or "Mvx.Name" for a class of the assemblies in ViewAssemblies; include and merge
    /// work as on Android. android:id, text, hint, visibility and enabled are set on the views.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private const string kAndroidNs = "http://schemas.android.com/apk/res/android";
        private static readonly string[] kShortNamespaces = { "Android.Widget", "Android.Views", "Android.Webkit" };
        private static readonly Dictionary<string, Type> iTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Assemblies that hold the view classes layouts name (MvvmCross's setup adds its own).</summary>
        public static readonly List<Assembly> ViewAssemblies = new List<Assembly> { typeof(LayoutInflater).Assembly };

        public LayoutInflater(Context aContext)
        {
            Context = aContext;
        }

        public Context Context { get; }

        /// <summary>Called for each view built, with its attributes (MvvmCross reads its bindings here).</summary>
        public Action<View, IAttributeSet> ViewCreated { get; set; }

        public static LayoutInflater From(Context aContext) => (LayoutInflater)aContext.GetSystemService(Context.LayoutInflaterService);

        public View Inflate(int aResource, ViewGroup aRoot) => Inflate(aResource, aRoot, aRoot != null);

        public View Inflate(int aResource, ViewGroup aRoot, bool aAttachToRoot)
        {
            var element = XDocument.Load(ResourceIdManager.FileOf(aResource)).Root;
            // Android throws InflateException for a merge root unless a root is given and
            // attachToRoot is true; this stub adds the children to aRoot whatever aAttachToRoot
            // is.
            if (element.Name.LocalName == "merge")
            {
                AddChildren(aRoot, element);
                return aRoot;
            }
            var view = Build(element);
            if (aRoot != null && aAttachToRoot)
            {
                aRoot.AddView(view);
                return aRoot;
            }
            // Unlike Android, a root that is given but not attached to sets no layout parameters
            // on the returned view.
            return view;
        }

        private View Build(XElement aElement)
        {
            var attrs = new AttributeSet(aElement);
            var type = TypeOf(aElement.Name.LocalName == "view" ? (string)aElement.Attribute("class") : aElement.Name.LocalName);
            var view = (View)(type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) }) != null
                ? Activator.CreateInstance(type, Context, attrs)
                : Activator.CreateInstance(type, Context));
            var id = Attribute(aElement, "id");
            if (id != null)
            {
                view.Id = ResourceIdManager.IdOf(id);
            }
            var visibility = Attribute(aElement, "visibility");
            if (visibility != null)
            {
                view.Visibility = (ViewStates)Enum.Parse(typeof(ViewStates), visibility, true);
            }
            var enabled = Attribute(aElement, "enabled");
            if (enabled != null)
            {
                view.Enabled = enabled != "false";
            }
            if (view is Android.Widget.TextView textView)
            {
                var text = Attribute(aElement, "text");
                var hint = Attribute(aElement, "hint");
                if (text != null)
                {
                    textView.Text = Text(Context, text);
                }
                if (hint != null)
                {
                    textView.Hint = Text(Context, hint);
                }
            }
            if (view is ViewGroup group)
            {
                AddChildren(group, aElement);
            }
            ViewCreated?.Invoke(view, attrs);
            view.FinishInflate();
            return view;
        }

        private void AddChildren(ViewGroup aParent, XElement aElement)
        {
            // A requestFocus element is skipped here, whereas Android gives focus to the view that
            // encloses it.
            foreach (var child in aElement.Elements())
            {
                if (child.Name.LocalName == "include")
                {
                    var layout = ResourceIdManager.IdOf((string)child.Attribute("layout"));
                    var included = Inflate(layout, aParent, false);
                    var id = Attribute(child, "id");
                    if (id != null)
                    {
                        included.Id = ResourceIdManager.IdOf(id);
                    }
                    if (included != aParent)
                    {
                        aParent.AddView(included);
                    }
                }
                else if (child.Name.LocalName != "requestFocus")
                {
                    aParent.AddView(Build(child));
                }
            }
        }

        private static Type TypeOf(string aName)
        {
            lock (iTypes)
            {
                if (!iTypes.TryGetValue(aName, out var type))
                {
                    var name = aName.StartsWith("Mvx.") ? aName.Substring(4) : aName;
                    var types = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => a.GetExportedTypes())
                        .Where(t => typeof(View).IsAssignableFrom(t)).ToList();
                    type = name.Contains('.') && !aName.StartsWith("Mvx.")
                        ? types.FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase))
                        : types.FirstOrDefault(t => t.Name == name && (kShortNamespaces.Contains(t.Namespace) || ViewAssemblies.Contains(t.Assembly) && aName.StartsWith("Mvx.")));
                    // An element name with no matching view class throws InvalidOperationException
                    // here, where Android throws InflateException.
                    iTypes[aName] = type ?? throw new InvalidOperationException("No view class for layout element " + aName);
                }
                return type;
            }
        }

        internal static string Attribute(XElement aElement, string aName) => (string)aElement.Attribute(XName.Get(aName, kAndroidNs));

        /// <summary>Literal text, or the string a "@string/name" reference names.</summary>
        internal static string Text(Context aContext, string aValue) =>
            aValue.StartsWith("@string/") ? aContext.GetString(ResourceIdManager.IdOf(aValue)) : aValue;

        private class AttributeSet : Java.Lang.Object, IAttributeSet
        {
            private readonly List<XAttribute> iAttributes;

            public AttributeSet(XElement aElement)
            {
                iAttributes = aElement.Attributes().Where(a => !a.IsNamespaceDeclaration).ToList();
            }

            public int AttributeCount => iAttributes.Count;
            public string GetAttributeName(int aIndex) => iAttributes[aIndex].Name.LocalName;
            public string GetAttributeValue(int aIndex) => iAttributes[aIndex].Value;

            public string GetAttributeValue(string aNamespace, string aName) =>
                iAttributes.FirstOrDefault(a => a.Name.LocalName == aName && (aNamespace == null || a.Name.NamespaceName == aNamespace))?.Value;
        }
    }
}
