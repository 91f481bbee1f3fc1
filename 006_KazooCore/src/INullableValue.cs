/*
 * Pairs a value with a flag that says whether a value is present.
 */
namespace Kazoo.Core
{
    public interface INullableValue<T>
    {
        bool HasValue { get; }
        T Value { get; }
    }
}
