/*
 * Sends each log write to every registered appender that is a LogAppender, in the order they were
 * added. One lock is shared with Add and Remove, so the list cannot change during a loop, and
 * writes from several threads reach the appenders one at a time. Each of the four Write overloads
 * matches an ILogPrepender entry point and calls the LogAppender.Write overload with the same
 * arguments. An exception from one appender is swallowed so the rest still get the message. Log
 * creates one of these as the last link of its prepender chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace meldaTo
{
    public class AppenderHandler : ILogPrepender
    {
        /// <summary>
        /// Guards iAppenderList for the whole of each loop and is re-entered inside it, so Add or
        /// Remove wait until a write has reached every appender.
        /// </summary>
        private readonly object iLock;

        /// <summary>
        /// Appenders get messages in the order they were registered. An appender added twice gets
        /// each message twice, and Remove takes out only its first entry.
        /// </summary>
        readonly List<ILogAppender> iAppenderList;

        public AppenderHandler()
        {
            iLock = new object();
            iAppenderList = new List<ILogAppender>();
        }

        private const string iLogErrorMessageFormat = "Log Error: {0}";

        public void Write(string aMessage, IEnumerable<ILogProperty> aProperties)
        {
            lock (iLock)
            {
                // The loop takes only the entries that are LogAppenders, so an ILogAppender that is
                // not one is passed over and the others still receive the message.
                foreach (LogAppender ap in iAppenderList.OfType<LogAppender>())
                {
                    // An appender that throws is skipped for this message only and stays
                    // registered. This includes a disposed one, which throws
                    // ObjectDisposedException.
                    try
                    {
                        lock (iLock)
                        {
                            ap.Write(aMessage, aProperties);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public void Write(string aMessage, IEnumerable<ILogProperty> aProperties, params object[] aArgs)
        {
            lock (iLock)
            {
                foreach (LogAppender ap in iAppenderList.OfType<LogAppender>())
                {
                    try
                    {
                        lock (iLock)
                        {
                            ap.Write(aMessage, aProperties, aArgs);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public void Write(string aMessage, IDictionary<string, object> aParams, IEnumerable<ILogProperty> aProperties)
        {
            lock (iLock)
            {
                foreach (LogAppender ap in iAppenderList.OfType<LogAppender>())
                {
                    try
                    {
                        lock (iLock)
                        {
                            ap.Write(aMessage, aParams, aProperties);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public void Write(string aMessage, Exception aException, IEnumerable<ILogProperty> aProperties)
        {
            lock (iLock)
            {
                foreach (LogAppender ap in iAppenderList.OfType<LogAppender>())
                {
                    try
                    {
                        lock (iLock)
                        {
                            ap.Write(aMessage, aException, aProperties);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public void Add(ILogAppender aAppender)
        {
            lock (iLock)
            {
                iAppenderList.Add(aAppender);
            }
        }

        public void Remove(ILogAppender aAppender)
        {
            lock (iLock)
            {
                iAppenderList.Remove(aAppender);
            }
        }
    }
}
