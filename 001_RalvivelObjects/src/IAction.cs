/*
 * Contract of a titled action that points to a url on the service.
 */
namespace Ralvivel.Objects
{
    public interface IAction : IRalvivelObject
    {
        string Title { get; }
        string Url { get; }
    }
}
