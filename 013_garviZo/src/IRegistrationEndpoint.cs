/*
 * Transport contract: an async JSON post that returns the parsed reply, and a blocking
 * remind-later call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace garviZo
{
    public interface IRegistrationEndpoint
    {
        Task<JsonValue> Post(JsonValue aValue);

        bool RemindMeLater(IEnumerable<ITopologyRegistration> aRegistrations, string aInstallId);
    }
}
