/*
 * Wraps another exception as its inner exception under the fixed message "ServiceException".
 */
using System;

namespace CyreTro.Os.App
{
    public class ServiceException : Exception
    {
        public ServiceException(Exception e) : base("ServiceException", e) { }
    }
}
