namespace meldaTo
{
    /// <summary>
    /// An appender that buffers its output and writes it to a file when flushed.
    /// </summary>
    public interface ILogFileAppender : ILogAppender
    {
        void Flush();
    }
}
