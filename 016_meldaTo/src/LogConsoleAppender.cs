/*
 * Accepts and counts writes but discards the formatted text; reading LogText throws
 * NotSupportedException.
 */
using System;

namespace meldaTo
{
    public class LogConsoleAppender : LogAppender
    {
        protected override void DoWrite(String aMessage)
        {
        }

        protected override String GetLogText()
        {
            throw new NotSupportedException();
        }
    }
}
