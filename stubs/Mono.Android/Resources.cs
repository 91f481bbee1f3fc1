// Stand-in for Android's resource lookup: the app's generated Resource class and its res/ folder are
// registered here, and layouts, menus, ids and strings are read from those files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Runtime
{
    /// <summary>
    /// Where the stand-in finds an app's resources. A host calls Register(typeof(Resource), folder) once:
    /// each const int of the Resource class's nested classes (Layout, Menu, Id, String ...) maps to
    /// "folder/kind/name", e.g. Resource.Layout.splash to folder/layout/splash.xml, and "@+id/name" to
    /// Resource.Id.name.
    /// </summary>
    public static class ResourceIdManager
    {
        private static readonly Dictionary<string, string> kKinds = new Dictionary<string, string>
        {
            { "Animation", "anim" }, { "Attribute", "attr" }, { "Boolean", "bool" }, { "Dimension", "dimen" },
        };
        private static readonly object iLock = new object();
        private static readonly Dictionary<int, string> iNames = new Dictionary<int, string>();
        private static readonly Dictionary<string, int> iIds = new Dictionary<string, int>();
        private static Dictionary<string, string> iValues;
        private static Type iResourceClass;

        /// <summary>
        /// Rewrites resource ids at run time, as Android's runtime does: each Styleable array's entries
        /// become the ids of the attributes its index constants name (Styleable.GridView[GridView_layout_header]
        /// is Attribute.layout_header's id), so styled attributes are read by the registered ids.
        /// </summary>
        public static void UpdateIdValues()
        {
            var styleable = iResourceClass?.GetNestedType("Styleable");
            if (styleable == null)
            {
                return;
            }
            var fields = styleable.GetFields(BindingFlags.Public | BindingFlags.Static);
            foreach (var array in fields.Where(f => f.FieldType == typeof(int[])))
            {
                var ids = (int[])array.GetValue(null);
                foreach (var index in fields.Where(f => f.IsLiteral && f.FieldType == typeof(int) && f.Name.StartsWith(array.Name + "_")))
                {
                    var id = IdOf("@attr/" + index.Name.Substring(array.Name.Length + 1));
                    var at = (int)index.GetValue(null);
                    if (ids != null && id != 0 && at < ids.Length)
                    {
                        ids[at] = id;
                    }
                }
            }
        }

        /// <summary>The app's res/ folder (holding layout/, menu/, values/ ...).</summary>
        public static string ResourcesFolder { get; set; }

        public static void Register(Type aResourceClass, string aResourcesFolder)
        {
            lock (iLock)
            {
                ResourcesFolder = aResourcesFolder;
                iValues = null;
                iIds["id/content"] = Android.Resource.Id.Content;
                foreach (var nested in aResourceClass.GetNestedTypes())
                {
                    var kind = kKinds.TryGetValue(nested.Name, out var k) ? k : nested.Name.ToLowerInvariant();
                    foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    {
                        var id = (int)field.GetValue(null);
                        var name = kind + "/" + field.Name;
                        iNames[id] = name;
                        iIds[name] = id;
                    }
                }
                iResourceClass = aResourceClass;
            }
            UpdateIdValues();
        }

        /// <summary>"kind/name" of a registered id, e.g. "layout/splash".</summary>
        public static string NameOf(int aId) => TryNameOf(aId) ?? throw new ArgumentException("No resource is registered with id 0x" + aId.ToString("x"));

        /// <summary>"kind/name" of a registered id, or null.</summary>
        internal static string TryNameOf(int aId)
        {
            lock (iLock)
            {
                return iNames.TryGetValue(aId, out var name) ? name : null;
            }
        }

        /// <summary>The file of a layout, menu or other file resource.</summary>
        public static string FileOf(int aId) => Path.Combine(ResourcesFolder ?? "", NameOf(aId) + ".xml");

        /// <summary>The id a reference names ("@+id/name", "@id/name", "@android:id/content"), or 0 (View.NoId style) when unknown.</summary>
        public static int IdOf(string aReference)
        {
            var name = aReference.TrimStart('@').Replace("+", "").Replace("android:", "");
            lock (iLock)
            {
                return iIds.TryGetValue(name, out var id) ? id : 0;
            }
        }

        /// <summary>A value from the values/ files (string, integer, colour ...), by its id.</summary>
        public static string ValueOf(int aId)
        {
            var name = NameOf(aId);
            lock (iLock)
            {
                if (iValues == null)
                {
                    iValues = new Dictionary<string, string>();
                    var folder = Path.Combine(ResourcesFolder ?? "", "values");
                    foreach (var file in Directory.Exists(folder) ? Directory.GetFiles(folder, "*.xml") : new string[0])
                    {
                        foreach (var e in XDocument.Load(file).Root.Elements().Where(e => e.Attribute("name") != null))
                        {
                            var kind = e.Name.LocalName == "item" ? (string)e.Attribute("type") : e.Name.LocalName;
                            iValues[kind + "/" + (string)e.Attribute("name")] = e.Value;
                        }
                    }
                }
                return iValues.TryGetValue(name, out var value) ? value.Replace("\\'", "'").Replace("\\n", "\n") : throw new ArgumentException("No value " + name);
            }
        }
    }
}

namespace Android
{
    /// <summary>The framework's own resource ids that 007 names.</summary>
    public static class Resource
    {
        public static class Id
        {
            public const int Content = 0x01020002;
            public const int Home = 0x0102002c;
        }

        public static class Styleable
        {
            public static int[] GridView = { 0x010100af, 0x01010114 };
        }

        public static class Drawable
        {
            public const int IcDialogAlert = 0x01080027;
        }
    }
}
