/*
 * Writes log messages to the Android system log with one fixed priority and tag, which are Info
 * and "Kazoo" unless others are given.
 */
using Android.Util;
using meldaTo;
using Log = Android.Util.Log;

namespace KazooAndroid
{
    class AndroidLogAppender : LogAppender
    {
        const string kDefaultTag = "Kazoo";
        readonly LogPriority iPriority;
        readonly string iTag;

        public AndroidLogAppender() : this(LogPriority.Info, kDefaultTag)
        {

        }

        public AndroidLogAppender(LogPriority aPriority, string aTag)
        {
            iPriority = aPriority;
            iTag = aTag;
        }

        protected override void DoWrite(string aMessage)
        {
            Log.WriteLine(iPriority, iTag, aMessage);
        }

        protected override string GetLogText()
        {
            // Messages go only to the system log, so asking this appender for log text always
            // throws NotSupportedException.
            throw new System.NotSupportedException();
        }
    }
}
