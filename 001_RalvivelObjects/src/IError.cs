/*
 * Contract of an error object from the service, with its text in Message.
 */
namespace Ralvivel.Objects
{
    public interface IError : IRalvivelObject
    {
        string Message { get; }
    }
}
