namespace meldaTo
{
    /// <summary>
    /// An output of a log; LogText is everything it holds, with the formatter's header and footer.
    /// </summary>
    public interface ILogAppender
    {
        string LogText { get; }
    }
}
