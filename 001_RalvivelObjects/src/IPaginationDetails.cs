using System.Collections.Generic;

namespace Ralvivel.Objects
{
    /// <summary>
    /// Further description of the Pagination object. Only public because of the extensions of the IPagination.
    /// </summary>
    public interface IPaginationDetails
    {
        /// <summary>
        /// CurrentPage is 0 when the service omits it.
        /// </summary>
        string BaseUrl { get; }
        uint CurrentPage { get; }
        IReadOnlyList<uint> AvailablePages { get; }
    }
}
