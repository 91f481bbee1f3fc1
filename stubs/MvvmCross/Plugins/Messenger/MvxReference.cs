// Stand-in for MvvmCross.Plugins.Messenger.MvxReference (MvvmCross 5).
namespace MvvmCross.Plugins.Messenger
{
    /// <summary>
    /// How the messenger holds a subscriber's action: Weak lets it go once nothing but the messenger
    /// holds the subscription token; Strong keeps it until the token is disposed.
    /// </summary>
    public enum MvxReference
    {
        Weak,
        Strong
    }
}
