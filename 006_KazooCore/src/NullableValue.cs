/*
 * HasValue is true when Value is not null, so for non-nullable value types it is always true.
 */
namespace Kazoo.Core
{
    internal class NullableValue<T> : INullableValue<T>
    {
        public NullableValue()
        {
        }

        public NullableValue(T aValue)
        {
            Value = aValue;
        }

        public bool HasValue
        {
            get { return Value != null; }
        }

        public T Value { get; private set; }
    }
}
