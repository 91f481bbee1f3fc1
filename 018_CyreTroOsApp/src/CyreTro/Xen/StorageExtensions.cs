/*
 * Adds whole-file text reading and writing to IFile, each running on a task that blocks until
 * OpenAsync completes.
 */
using System.Threading.Tasks;
using System.IO;

namespace CyreTro.Xen
{
    public static class StorageExtensions
    {
        public static Task<string> ReadAllTextAsync(this IFile aFile)
        {
            return Task.Factory.StartNew<string>(() => {
                // If the file fails to open, Result throws an AggregateException inside the task.
                using (Stream stream = aFile.OpenAsync(EFileAccessMode.Read).Result)
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            });
        }

        public static Task WriteAllTextAsync(this IFile aFile, string aContents)
        {
            return Task.Factory.StartNew(() => {
                using (Stream stream = aFile.OpenAsync(EFileAccessMode.ReadWrite).Result)
                {
                    // Truncates first so that a shorter text leaves no tail of the old contents.
                    stream.SetLength(0);
                    // Disposing the writer flushes it and closes the stream.
                    using (StreamWriter reader = new StreamWriter(stream))
                    {
                        reader.Write(aContents);
                    }
                }
            });
        }
    }
}
