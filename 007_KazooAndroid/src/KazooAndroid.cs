/*
 * Application class, created with a large heap and not debuggable, that exposes itself through a
 * static Instance and makes the activity last recorded by its lifecycle listener available to the
 * rest of the app. CurrentActivity returns null until OnCreate has created the listener and after
 * Dispose has cleared it.
 */
using System;
using Android.App;
using Android.Util;

namespace KazooAndroid
{
    [Application(Name = "uk.co.peldevio.kazoo.KazooAndroid", Debuggable = false, LargeHeap = true)]
    public class KazooAndroid : Application
    {
        public static KazooAndroid Instance { get; private set; }

        public KazooAndroid()
        {
        }

        /// <summary>
        /// Constructor called by the runtime when it wraps an existing Java object through its JNI
        /// handle.
        /// </summary>
        public KazooAndroid(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
           : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Sets Instance and registers the lifecycle listener, which holds the network locks, tracks
        /// the current activity and reads the "Mocking" extra of the first activity.
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();
            Instance = this;
            lifecycleListener = new ActivityLifecycleListener(this);
            RegisterActivityLifecycleCallbacks(lifecycleListener);
        }

        public Activity CurrentActivity
        {
            get
            {
                // The null check covers calls made before OnCreate or after Dispose.
                return lifecycleListener?.CurrentActivity;
            }
        }

        private ActivityLifecycleListener lifecycleListener;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lifecycleListener?.Dispose();
                // Set to null so that CurrentActivity returns null after disposal instead of using
                // a disposed listener.
                lifecycleListener = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Java package prefix, the same one used in the Register and Application names in these
        /// files.
        /// </summary>
        static public string kJavaNamespace = "uk.co.peldevio.kazoo";
    }
}
