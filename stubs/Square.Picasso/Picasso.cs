// Stand-in for Square's Picasso (Squareup.Picasso): the calls 007 makes, loading nothing. A request
// keeps its placeholder; Into shows it (a drawable resource) on the image view.
using System.Collections.Generic;
using Android.Content;
using Android.Widget;

namespace Squareup.Picasso
{
    /// <summary>The image loader of a context; nothing loads, so there is nothing to pause or cancel.</summary>
    public class Picasso : Java.Lang.Object
    {
        private static readonly Dictionary<Context, Picasso> iInstances = new Dictionary<Context, Picasso>();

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

        public RequestCreator Load(string aPath) => new RequestCreator();
        public RequestCreator Load(int aResourceId) => new RequestCreator().Placeholder(aResourceId);

        public void CancelRequest(ImageView aView)
        {
        }

        public void PauseTag(Java.Lang.Object aTag)
        {
        }

        public void ResumeTag(Java.Lang.Object aTag)
        {
        }
    }

    /// <summary>A request to load an image into a view.</summary>
    public class RequestCreator : Java.Lang.Object
    {
        private int iPlaceholder;

        internal RequestCreator()
        {
        }

        public RequestCreator Placeholder(int aResourceId) { iPlaceholder = aResourceId; return this; }
        public RequestCreator Error(int aResourceId) => this;
        public RequestCreator Resize(int aWidth, int aHeight) => this;
        public RequestCreator CenterInside() => this;
        public RequestCreator Tag(Java.Lang.Object aTag) => this;

        /// <summary>Nothing is loaded: the view shows the placeholder.</summary>
        public void Into(ImageView aTarget) => aTarget.SetImageResource(iPlaceholder);
    }
}
