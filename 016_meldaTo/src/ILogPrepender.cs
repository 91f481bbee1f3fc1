using System;
using System.Collections.Generic;

namespace meldaTo
{
    /// <summary>
    /// One link of the chain between a log and its appenders.
    /// </summary>
    public interface ILogPrepender
    {
        void Write(string aMessage, IEnumerable<ILogProperty> aProperties);
        void Write(string aFormat, IEnumerable<ILogProperty> aProperties, params object[] aArgs);
        void Write(string aMessage, IDictionary<string, object> aParams, IEnumerable<ILogProperty> aProperties);
        void Write(string aMessage, Exception aException, IEnumerable<ILogProperty> aProperties);
    }
}
