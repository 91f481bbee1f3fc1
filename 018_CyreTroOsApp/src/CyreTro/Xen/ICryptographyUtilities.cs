namespace CyreTro.Xen
{
    public interface ICryptographyUtilities
    {
        /// <summary>
        /// A checksum of the text: equal texts give equal hashes on every platform.
        /// </summary>
        string CalculateHash(string aText);
    }
}
