/*
 * Two-way conversion between a source object type and a destination type.
 */
namespace telreRen
{
    public interface ISerializer<TSource, TDest>
    {
        TSource Deserialize(TDest aBlob);
        TDest Serialize(TSource aObject);
    }
}
