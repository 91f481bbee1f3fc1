namespace CyreTro.Os.App
{
    /// <summary>
    /// An RSA key pair, each key in PEM text.
    /// </summary>
    public interface IKeyPair
    {
        string PublicKey { get; }
        string PrivateKey { get; }
    }
}
