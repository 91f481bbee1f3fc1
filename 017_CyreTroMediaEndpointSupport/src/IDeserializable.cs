/*
 * Lets a type load itself from a client object of type T, which it also exposes.
 */
namespace CyreTro.MediaEndpoint.Support
{
    public interface IDeserializable<T>
    {
        T Client { get; set; }
        void Deserialize(T aClient);
    }
}
