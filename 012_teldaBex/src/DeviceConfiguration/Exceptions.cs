/*
 * Defines three exception types for configuration errors. Each adds nothing beyond a parameterless
 * constructor and a message constructor that pass straight to Exception.
 */
using System;

namespace teldaBex.DeviceConfiguration
{
    public class ProxyNotPresentException : Exception
    {
        public ProxyNotPresentException() : base() { }
        public ProxyNotPresentException(string message) : base(message) { }
    }

    public class ValueUnchangedException : Exception
    {
        public ValueUnchangedException() : base() { }
        public ValueUnchangedException(string message) : base(message) { }
    }

    public class InvalidValueException : Exception
    {
        public InvalidValueException() : base() { }
        public InvalidValueException(string message) : base(message) { }
    }
}
