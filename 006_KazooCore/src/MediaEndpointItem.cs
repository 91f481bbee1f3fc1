namespace Kazoo.Core
{
    /// <summary>
    /// A media server entry of a settings list: its name and whether it is available now.
    /// </summary>
    public class MediaEndpointItem
    {
        public MediaEndpointItem(string aName, bool aAvailable)
        {
            Name = aName;
            Available = aAvailable;
        }

        public string Name { get; }
        public bool Available { get; }
    }
}
