/*
 * Looks up localised text in the app's Android string resources by key, and returns the comment
 * instead when no resource has that name.
 */
using CyreTro.Os.App;

namespace KazooAndroid
{
    public class LocalisedTextProvider : ILocalisedTextProvider
    {
        public string Text(string key, string comment)
        {
            var resId = global::Android.App.Application.Context.Resources.GetIdentifier(key, "string", global::Android.App.Application.Context.PackageName);
            // GetIdentifier returns 0 when no string resource matches the key.
            if (resId == 0)
            {
                return comment;
            }

            return global::Android.App.Application.Context.GetString(resId);
        }

        public string Language
        {
            get { return Java.Util.Locale.Default.Language; }
        }
    }
}
