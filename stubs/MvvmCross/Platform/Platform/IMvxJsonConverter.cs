// Stand-in for MvvmCross.Platform.Platform.IMvxJsonConverter (MvvmCross 5).
namespace MvvmCross.Platform.Platform
{
    /// <summary>The text serializer the app registers for JSON (navigation parameters).</summary>
    public interface IMvxJsonConverter : IMvxTextSerializer
    {
    }
}
