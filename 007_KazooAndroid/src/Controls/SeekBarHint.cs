/*
 * Provides a seek bar that can be made read-only and a layout that shows a time hint above its
 * seek bar while the user drags it. SeekBarHint finds its hint text and seek bar children after
 * inflation, shows the hint when tracking starts, moves and relabels it as progress changes, and
 * on release hides it and raises Seeked with the final progress in a ProgressEventArgs.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Kazoo.Core.ValueConverters;

namespace KazooAndroid.Controls
{
    /// <summary>
    /// Carries a seek position to Seeked handlers, which receive it typed as EventArgs.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        private ProgressEventArgs()
            :base()
        {
        }

        public ProgressEventArgs(int aProgress)
        {
            Progress = aProgress;
        }
        
        public int Progress { get; private set; }
    }

    public class SeekBarCanReadonly : SeekBar
    {
        public SeekBarCanReadonly (Context aContext)
            : base (aContext)
        {
        }

        public SeekBarCanReadonly (Context aContext, IAttributeSet attrs) 
                : base(aContext, attrs)
        {
        }

        public SeekBarCanReadonly (Context aContext, IAttributeSet attrs, int defStyle) 
                : base (aContext, attrs, defStyle)
        {
        }

        /// <summary>
        /// A disabled bar consumes no touches, so the user cannot drag it.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (!Enabled)
            {
                return false;
            }
            return base.OnTouchEvent(e);
        }
    }
    
    public class SeekBarHint : LinearLayout 
    {
        public event EventHandler<EventArgs> Seeked;

        /// <summary>
        /// True while the user drags the bar; tells programmatic progress changes apart from the
        /// user's.
        /// </summary>
        private bool iIsTrackingTouch;
        private TextView iHintView;
        private SeekBar iSeekbar;
    
        public SeekBarHint (Context aContext)
            : base (aContext)
        {
        }

        public SeekBarHint (Context aContext, IAttributeSet attrs) 
            : base(aContext, attrs)
        {
        }

        public SeekBarHint (Context aContext, IAttributeSet attrs, int defStyle) 
            : base (aContext, attrs, defStyle)
        {
        }
    
        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
        }

        /// <summary>
        /// The hint and seek bar are optional children looked up by id; without a seek bar no
        /// handlers are wired, and without a hint seeking still raises Seeked.
        /// </summary>
        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();
            if (FindViewById(Resource.Id.hint) is TextView)
            {
                iHintView = (TextView)FindViewById(Resource.Id.hint);
            }

            var formatter = new TimeInMinutesAndSecondsValueConverter();
            if (FindViewById(Resource.Id.seek_bar) is SeekBar)
            {
                iSeekbar = (SeekBar)FindViewById(Resource.Id.seek_bar);
                
                iSeekbar.StartTrackingTouch += (s, e) => 
                {
                    iIsTrackingTouch = true;
                    // A bar with Max 0 has no range, so the hint stays hidden.
                    if (iHintView != null && iSeekbar.Max > 0)
                    {
                        iHintView.Visibility = ViewStates.Visible;
                    }
                };

                iSeekbar.StopTrackingTouch += (s, e) =>
                {
                    if (Seeked != null)
                    {
                        Seeked(this, new ProgressEventArgs(iSeekbar.Progress));
                    }

                    if (iHintView != null)
                    {
                        iHintView.Visibility = ViewStates.Invisible;
                    }

                    iIsTrackingTouch = false;
                };

                iSeekbar.ProgressChanged += (s, e) =>
                {
                    // Max must be positive because the hint position divides by it.
                    if (iSeekbar.Max > 0)
                    {
                        if (!iIsTrackingTouch)
                        {
                            iSeekbar.Progress = e.Progress;
                        }

                        if (iHintView != null)
                        {
                            // The progress is formatted as minutes and seconds by the core
                            // converter.
                            var text = formatter.Convert((uint)e.Progress, typeof(string), null, null).ToString();
                            iHintView.SetText(text, TextView.BufferType.Normal);
                            int total = iSeekbar.Width - iSeekbar.PaddingLeft - iSeekbar.PaddingRight;
                            // The hint's left edge follows the thumb's share of the track: a 500
                            // px bar with 20 px padding each side has 460 px, so progress 30 of
                            // 120 places it at 20 + 115 = 135.
                            double pos = iSeekbar.PaddingLeft + ((double)total * iSeekbar.Progress / iSeekbar.Max);
                            iHintView.SetX((int)pos);
                        }
                    }
                };
            }
        }
    }
}
