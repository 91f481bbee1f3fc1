namespace CyreTro.Tcp
{
    /// <summary>
    /// Counters of a session's send queue, taken at one moment.
    /// </summary>
    public interface ISendQueueDiagnostics
    {
        int FlushCount { get; }
        int FlushedCount { get; }
        int FullCount { get; }
        int ClearCount { get; }
        int QueuedBytes { get; }
        int ClearedBytes { get; }
        int SentBytes { get; }
        int CurrentBytes { get; }
    }
}
