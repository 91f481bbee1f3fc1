namespace CyreTro.Os.Support
{
    /// <summary>
    /// A subnet discovery can run on, as the settings list it.
    /// </summary>
    public interface ISubnet
    {
        string Name { get; }
        bool Connected { get; }
        bool Selected { get; }

        /// <summary>
        /// Makes this the subnet discovery runs on.
        /// </summary>
        void Select();
    }
}
