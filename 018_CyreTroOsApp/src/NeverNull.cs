namespace CyreTro.Os.App
{
    public class NeverNull<T> : INeverNull<T>
    {
        private readonly T iValue;

        /// <summary>
        /// Holds no value: Value is the type's default.
        /// </summary>
        public NeverNull()
        {
        }

        public NeverNull(T aValue)
        {
            iValue = aValue;
        }

        public T Value
        {
            get { return iValue; }
        }
    }
}
