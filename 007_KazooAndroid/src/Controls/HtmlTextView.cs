/*
 * Text view that treats whatever text it is given as HTML, rendering the markup and making its
 * links tappable.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Widget;

namespace KazooAndroid.Controls
{
    public class HtmlTextView : TextView
    {
        public HtmlTextView(Context context) : base(context)
        {
            Init();
        }

        public HtmlTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public HtmlTextView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Init();
        }

        void Init()
        {
        }

        /// <summary>
        /// Every SetText through this overload is parsed; from API 24 the two-argument FromHtml
        /// with legacy mode is used, and below 24 only the one-argument form exists.
        /// </summary>
        public override void SetText(Java.Lang.ICharSequence text, TextView.BufferType type)
        {
            ISpanned formattedText;
            if ((int)Build.VERSION.SdkInt < 24)
            {
                // Null text is treated as empty text.
                formattedText = Html.FromHtml(text?.ToString() ?? string.Empty);
            }
            else
            {
                formattedText = Html.FromHtml(text?.ToString() ?? string.Empty, FromHtmlOptions.ModeLegacy);
            }
            base.SetText(formattedText, type);
            LinksClickable = true;
            // A LinkMovementMethod is what lets taps on the parsed link spans open them.
            MovementMethod = new LinkMovementMethod();
        }
    }
}
