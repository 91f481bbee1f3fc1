namespace Kazoo.Core
{
    /// <summary>
    /// A media server entry of a settings list: its id and name, whether it is selected and whether
    /// it is available now.
    /// </summary>
    public class MediaEndpointItem
    {
        public MediaEndpointItem(MediaServerSetting aSetting, bool aAvailable)
        {
            Id = aSetting.Id;
            Name = aSetting.Name;
            Selected = aSetting.Selected;
            Available = aAvailable;
        }

        public string Id { get; }
        public string Name { get; }
        public bool Selected { get; }
        public bool Available { get; }
    }
}
