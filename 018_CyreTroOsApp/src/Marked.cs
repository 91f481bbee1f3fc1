namespace CyreTro.Os.App
{
    /// <summary>
    /// A value with the marker string it was created under.
    /// </summary>
    public class Marked<T>
    {
        public Marked(string aMarker, T aValue)
        {
            Marker = aMarker;
            Value = aValue;
        }

        public string Marker { get; }
        public T Value { get; }
    }
}
