/*
 * Touch listener that clicks a view once on press and then repeatedly while it stays pressed: a
 * first repeat after the initial interval, then one every normal interval, until the finger lifts,
 * the gesture is cancelled or the touch goes outside.
 */
using Android.OS;
using Android.Views;

namespace KazooAndroid.Controls
{
    public class RepeatListener : Java.Lang.Object, View.IOnTouchListener
    {
        private Handler iHandler;

        private int iInitialInterval;
        private readonly int iNormalInterval;

        private bool iActive = false;
        private View iDownView;

        public RepeatListener(int initialInterval, int normalInterval)
        {
            // A Handler built without a looper posts to the looper of the thread that creates the
            // listener, which is where the repeated clicks then run.
            iHandler = new Handler();
            iInitialInterval = initialInterval;
            iNormalInterval = normalInterval;
        }

        /// <summary>
        /// Reposts itself before clicking, so with 500 and 200 ms a one-second hold clicks at 0,
        /// 500, 700 and 900 ms.
        /// </summary>
        void Update()
        {
            if (iActive)
            {
                // perform normal click
                iHandler.PostDelayed(this.Update, iNormalInterval);
                if (iDownView != null)
                {
                    iDownView.PerformClick();
                }
            }
        }

        public bool OnTouch(View v, MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    iActive = true;
                    // Removing pending callbacks first keeps a quick second press from starting a
                    // second repeat chain.
                    iHandler.RemoveCallbacks(this.Update);
                    iHandler.PostDelayed(this.Update, iInitialInterval);
                    iDownView = v;

                    // perform initial click
                    if (iDownView != null)
                    {
                        iDownView.PerformClick();
                    }
                    return true;

                case MotionEventActions.Up:
                case MotionEventActions.Cancel:
                case MotionEventActions.Outside:
                    iActive = false;
                    iHandler.RemoveCallbacks(this.Update);
                    iDownView = null;
                    return true;
            }

            return false;
        }
    }
}
