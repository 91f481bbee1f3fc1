/*
 * Entry point for writing: Write sends a message with no properties into a prepender chain that
 * ends in an AppenderHandler. With returns a new Log whose chain adds one key/value property and
 * then continues into this Log's chain, so its messages reach this Log's appenders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using meldaTo.Prependers;

namespace meldaTo
{
    public class Log : ILog
    {
        private readonly object iLock;

        private readonly ILogPrepender iLogPrepender;
        private readonly AppenderHandler iAppendHandler;
        
        public Log()
        {
            iLock = new object();
            iAppendHandler = new AppenderHandler();
            // The handler is the end of the chain; for a Log built without With, iLogPrepender and
            // iAppendHandler are the same object.
            iLogPrepender = iAppendHandler as ILogPrepender;
        }

        public Log(ILogAppender aLogAppender)
            : this()
        {
            iAppendHandler.Add(aLogAppender);
        }

        private Log(ILogPrepender aLogPrepender)
            : this()
        {
            iLogPrepender = aLogPrepender;
        }

        public ILog With(String aKey, Object aValue)
        {
            // Wraps the current chain rather than the handler, so repeated With calls stack their
            // properties.
            return new Log(new LogPropertyPrepender(iLogPrepender, aKey, aValue));
        }

        public void Write(string aValue)
        {
            lock (iLock)
            {
                iLogPrepender.Write(aValue, Enumerable.Empty<ILogProperty>());
            }
        }

        public ILogPrepender LogPrepender { get { return iLogPrepender; } }

        public void AddAppender(ILogAppender aAppender)
        {
            lock (iLock)
            {
                iAppendHandler.Add(aAppender);
            }
        }

        public void RemoveAppender(ILogAppender aAppender)
        {
            lock (iLock)
            {
                iAppendHandler.Remove(aAppender);
            }
        }
    }
}
