namespace meldaTo
{
    /// <summary>
    /// Turns records into text; Header and Footer wrap the whole log and the separator ends each
    /// record.
    /// </summary>
    public interface ILogFormatter
    {
        string Header { get; }
        string Footer { get; }
        string LogRecordSeparator { get; }

        string Format(ILogRecord aLogRecord);
        string FormatParams(ILogRecordParams aLogRecordParams);
        string FormatException(ILogRecordException aLogRecordException);
    }
}
