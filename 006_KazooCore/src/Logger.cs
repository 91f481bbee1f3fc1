/*
 * Builds two separate logs when constructed. The application log writes to the console and to a
 * single file. The network log writes only to an in-memory appender. Callers write through AppLog
 * or NetLog, can attach more appenders to either log, read each log's text back, and flush the
 * file appender when they choose.
 */
using CyreTro.Xen;
using meldaTo;

namespace Kazoo.Core
{
    public class Logger
    {
        private readonly Log iAppLogMgr;
        private readonly Log iNetLogMgr;
        private readonly ILogAppender iConsoleLog;
        private readonly ILogAppender iMemoryLog;
        private readonly LogFileAppender iFileLog;

        public Logger(IFileSystem aFileSystem)
        {
            iAppLogMgr = new Log();
            iNetLogMgr = new Log();

            iConsoleLog = new LogConsoleAppender();
            iAppLogMgr.AddAppender(iConsoleLog);

            // This appender is stored as LogFileAppender rather than ILogAppender because
            // AppLogText reads its LogText and FlushFileAppenders calls its Flush.
            iFileLog = new LogSingleFileAppender(aFileSystem, string.Empty, "UserLog.txt", 500);
            iAppLogMgr.AddAppender(iFileLog);

            iMemoryLog = new LogMemoryAppender(1024 * 512);
            iNetLogMgr.AddAppender(iMemoryLog);
        }

        public void AddAppender(ILogAppender aAppender)
        {
            iAppLogMgr.AddAppender(aAppender);
        }

        public void AddNetLogAppender(ILogAppender aAppender)
        {
            iNetLogMgr.AddAppender(aAppender);
        }

        public string NetLogText
        {
            get
            {
                return iMemoryLog.LogText;
            }
        }

        public string AppLogText
        {
            get
            {
                return iFileLog.LogText;
            }
        }

        public ILog AppLog
        {
            get
            {
                return iAppLogMgr;
            }
        }

        public ILog NetLog
        {
            get
            {
                return iNetLogMgr;
            }
        }

        public void FlushFileAppenders()
        {
            iFileLog.Flush();
        }
    }
}
