using CyreTro.Xen;
using System;
using System.Threading.Tasks;

namespace meldaTo
{
    /// <summary>
    /// Writes to one file that is replaced each time an appender is created.
    /// </summary>
    public class LogSingleFileAppender : LogFileAppender
    {
        private IFile iFile;

        public LogSingleFileAppender(IFileSystem aFileSystem, IFolder aLogRoot, string aFolderName, string aFilename, uint aFlushMaxRateTimeout)
            : base(aFileSystem, aFlushMaxRateTimeout)
        {
            try
            {
                // The async calls are run on the thread pool and waited on so the constructor can
                // be synchronous without blocking on a captured context.
                iFile = Task.Run(() => CreateLogFile(aLogRoot, aFolderName, aFilename)).Result;
                iStream = Task.Run(() => iFile.OpenAsync(EFileAccessMode.ReadWrite)).Result;
                iTextWriter = new System.IO.StreamWriter(iStream);
            }
            catch (AggregateException ae)
            {
                // Any failure while opening is swallowed and leaves iTextWriter null, so the
                // appender then drops writes silently.
                ae.Handle((e) => true);
            }
            catch (ArgumentNullException)
            {
            }
        }

        public LogSingleFileAppender(IFileSystem aFileSystem, string aFolderName, string aFilename, uint aFlushMaxRateTimeout)
            : this(aFileSystem, null, aFolderName, aFilename, aFlushMaxRateTimeout)
        {}

        public LogSingleFileAppender(IFileSystem aFileSystem, string aFolderName, string aFilename)
            : this(aFileSystem, aFolderName, aFilename, 0)
        { }

        public LogSingleFileAppender(IFileSystem aFileSystem, IFolder aLogRoot, string aFolderName, string aFilename)
            : this(aFileSystem, aLogRoot, aFolderName, aFilename, 0)
        { }

        public LogSingleFileAppender(IFileSystem aFileSystem, IFolder aLogRoot, string aFilename)
            : this(aFileSystem, aLogRoot, String.Empty, aFilename)
        { }

        protected override void DoWrite(string aMessage)
        {
            lock (iLock)
            {
                if (iTextWriter != null)
                {
                    try
                    {
                        iTextWriter.Write(aMessage);
                        // A flush is requested after every write; with a throttle timeout it is
                        // delayed until writing stops.
                        Flush(aModerated: true);
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }
                else
                {
                    // There is no fallback for a failure to create a filestream writer.  We don't want to log
                    // to the debug window / Console because of the amount of logging that we do.  We could log to
                    // a LogMemoryAppender (in case our file was completely full - we'd be able to read the error
                    // from the in-memory log) but then if we filled the memory we'd never see any output and would need
                    // to decide what to do with it all (it'd be lost forever).  We've decided not to log in this situation.
                }
            }
        }

        /// <summary>
        /// Reads the whole file back, so the writer is closed first to release the file, and then
        /// reopened for appending.
        /// </summary>
        protected override String GetLogText()
        {
            lock (iLock)
            {
                try
                {
                    try
                    {
                        if (iTextWriter != null)
                        {
                            iTextWriter.Flush(); // Last minute flush before we read back
                            iTextWriter.Dispose();
                            iTextWriter = null;
                        }
                        if (iStream != null)
                        {
                            iStream.Dispose();
                            iStream = null;
                        }

                        // The finally block runs before this value returns, so the file is
                        // reopened even when reading succeeds.
                        return Task.Run(() => iFile.ReadAllTextAsync()).Result;
                    }
                    finally
                    {
                        try
                        {
                            iStream = Task.Run(() => iFile.OpenAsync(EFileAccessMode.ReadWrite)).Result;
                            // The new writer is positioned at the end so later writes append
                            // instead of overwriting.
                            iStream.Seek(0, System.IO.SeekOrigin.End);
                            iTextWriter = new System.IO.StreamWriter(iStream);
                        }
                        catch (AggregateException ae)
                        {
                            ae.Handle((e) => true);
                        }
                        catch (System.IO.IOException)
                        {
                        }
                    }
                }
                catch (AggregateException ae)
                {
                    ae.Handle((e) => true);
                }
                catch (System.IO.IOException)
                {
                }

                // Reached only when reading failed; the log text is then empty.
                return String.Empty;
            }
        }

        private async Task<IFile> CreateLogFile(IFolder aLogRoot, string aFolderName, string aFilename)
        {
            if (aLogRoot == null)
            {
                aLogRoot = await iFileSystem.CreateLocalApplicationStorage();
            }

            var currentFolder = aLogRoot;
            if (!String.IsNullOrEmpty(aFolderName))
            {
                // aFolderName may hold several segments separated by the file system's separator,
                // and each folder is created in turn.
                foreach (var pathSegment in aFolderName.Split(iFileSystem.DirectorySeparator))
                {
                    currentFolder = await currentFolder.CreateFolderAsync(pathSegment);
                }
            }

            // ReplaceExisting clears any previous log with the same name.
            return await currentFolder.CreateFileAsync(aFilename, EFileSystemCollisionOption.ReplaceExisting);
        }
    }
}
