namespace CyreTro.Tcp
{
    /// <summary>
    /// Counters of one pooled session, over all the connections it has served, with those of its
    /// send queue.
    /// </summary>
    public interface ITcpSessionDiagnostics : ISendQueueDiagnostics
    {
        int OpenCount { get; }
        int CloseCount { get; }
        int ReceiveBytes { get; }
    }
}
