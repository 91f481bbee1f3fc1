namespace meldaTo
{
    /// <summary>
    /// A key/value tag attached to a record.
    /// </summary>
    public interface ILogProperty
    {
        string Key { get; }
        object Value { get; }
    }
}
