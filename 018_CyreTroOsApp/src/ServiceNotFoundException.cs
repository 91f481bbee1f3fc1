/*
 * Exception type whose three constructors pass straight to the matching Exception constructors
 * without adding data.
 */
using System;

namespace CyreTro.Os.App
{
    public class ServiceNotFoundException : Exception
    {
        public ServiceNotFoundException() : base() { }
        public ServiceNotFoundException(string aMessage) : base(aMessage) { }
        public ServiceNotFoundException(string aMessage, Exception aInnerException) : base(aMessage, aInnerException) { }
    }
}
