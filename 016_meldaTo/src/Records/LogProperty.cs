/*
 * Plain settable key/value pair; the public setters let LogPropertyConverter's populate step fill
 * an instance from JSON.
 */
using System;

namespace meldaTo.Records
{
    public class LogProperty : ILogProperty
    {
        private String iKey;
        private Object iValue;

        public String Key
        {
            get
            {
                return (iKey);
            }
            set
            {
                iKey = value;
            }
        }

        public Object Value
        {
            get
            {
                return (iValue);
            }
            set
            {
                iValue = value;
            }
        }
    }
}
