/*
 * Generic contract for a response that pairs a Head with a list of typed body entries.
 */
using System.Collections.Generic;

namespace CyreTro.TuneIn
{
    using CyreTro.MediaEndpoint.Support;

    public interface IExactResponse<T>
    {
        Head       Head
        {
            get;
            set;
        }

        List<T> Body
        {
            get;
            set;
        }
    }

}
