// Stand-in for Square's Picasso (Squareup.Picasso): the calls 007 makes, loading nothing. A request
// records what it was asked for; Into shows the placeholder (a drawable resource) on the image view.
using System.Collections.Generic;
using Android.Content;
using Android.Widget;

namespace Squareup.Picasso
{
    /// <summary>The image loader of a context; requests are grouped by tag so a scroll can pause them.</summary>
    public class Picasso : Java.Lang.Object
    {
        private static readonly Dictionary<Context, Picasso> iInstances = new Dictionary<Context, Picasso>();
        private readonly HashSet<object> iPausedTags = new HashSet<object>();

        public static Picasso With(Context aContext)
        {
            var key = aContext?.ApplicationContext ?? aContext;
            lock (iInstances)
            {
                if (!iInstances.TryGetValue(key, out var picasso))
                {
                    iInstances[key] = picasso = new Picasso();
                }
                return picasso;
            }
        }

        public RequestCreator Load(string aPath) => new RequestCreator(aPath);
        public RequestCreator Load(int aResourceId) => new RequestCreator(null).Placeholder(aResourceId);

        public void CancelRequest(ImageView aView)
        {
        }

        public void PauseTag(Java.Lang.Object aTag) => iPausedTags.Add(aTag);
        public void ResumeTag(Java.Lang.Object aTag) => iPausedTags.Remove(aTag);
        public bool IsPaused(Java.Lang.Object aTag) => iPausedTags.Contains(aTag);
    }

    /// <summary>A request to load an image into a view.</summary>
    public class RequestCreator : Java.Lang.Object
    {
        internal RequestCreator(string aPath)
        {
            Path = aPath;
        }

        public string Path { get; }
        private int iPlaceholder;

        public RequestCreator Placeholder(int aResourceId) { iPlaceholder = aResourceId; return this; }
        public RequestCreator Error(int aResourceId) => this;
        public RequestCreator Resize(int aWidth, int aHeight) => this;
        public RequestCreator CenterInside() => this;
        public RequestCreator CenterCrop() => this;
        public RequestCreator Tag(Java.Lang.Object aTag) => this;

        /// <summary>Nothing is loaded: the view shows the placeholder.</summary>
        public void Into(ImageView aTarget) => aTarget.SetImageResource(iPlaceholder);
    }
}
