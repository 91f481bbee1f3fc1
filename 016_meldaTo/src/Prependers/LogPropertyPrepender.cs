/*
 * Wraps another ILogPrepender and puts one key/value property in front of the properties each
 * message carries. Log.With nests these: writing x through Log().With("a",1).With("b",2) reaches
 * the appenders with properties a then b. Each outer layer passes on its own property, and the
 * inner layer puts its property before it.
 */
using System.Collections.Generic;
using System.Linq;
using meldaTo.Records;

namespace meldaTo.Prependers
{
    public class LogPropertyPrepender : ILogPrepender
    {
        readonly ILogPrepender iLogPropertyPrepender;
        readonly string iKey;
        readonly object iValue;

        public LogPropertyPrepender(ILogPrepender aLogPropertyPrepender, string aKey, object aValue)
        {
            iLogPropertyPrepender = aLogPropertyPrepender;
            iKey = aKey;
            iValue = aValue;
        }

        IEnumerable<LogProperty> Get()
        {
            yield return new LogProperty() { Key = iKey, Value = iValue };
        }

        public void Write(string aMessage, IEnumerable<ILogProperty> aProperties)
        {
            // Get is lazy and Concat is deferred, so the sequence is built only when a formatter
            // enumerates it.
            iLogPropertyPrepender.Write(aMessage, Get().Concat(aProperties));
        }

        public void Write(string aFormat, IEnumerable<ILogProperty> aProperties, params object[] aArgs)
        {
            iLogPropertyPrepender.Write(aFormat, Get().Concat(aProperties), aArgs);
        }

        /// <summary>
        /// Params and exception writes are forwarded with the incoming properties only; this
        /// layer's key/value is not added to them.
        /// </summary>
        public void Write(string aMessage, IDictionary<string, object> aParams, IEnumerable<ILogProperty> aProperties)
        {
            iLogPropertyPrepender.Write(aMessage, aParams, aProperties);
        }

        public void Write(string aMessage, System.Exception aException, IEnumerable<ILogProperty> aProperties)
        {
            iLogPropertyPrepender.Write(aMessage, aException, aProperties);
        }
    }
}
