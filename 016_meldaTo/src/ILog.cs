namespace meldaTo
{
    /// <summary>
    /// What callers write to. The format, dictionary and exception forms of Write are extensions
    /// in LogExtensions.
    /// </summary>
    public interface ILog
    {
        void Write(string aValue);

        /// <summary>
        /// A log that adds the property tag = function to each plain or formatted record it writes.
        /// </summary>
        ILog With(string tag, object function);

        ILogPrepender LogPrepender { get; }
    }
}
