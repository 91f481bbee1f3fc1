/*
 * Saves each service's OAuth token details as one encrypted JSON array under the key
 * "{serviceId}.Store", replacing the whole list on every save. When nothing is stored, GetTokens
 * deserialises a serialised empty sequence, so a new service reads back an empty collection rather
 * than null.
 */
using System.Collections.Generic;
using System.Linq;

using evtaFen;

using Newtonsoft.Json;

namespace StreamingService.OAuth
{
    public class OAuthTokenSecureStorage : IOAuthTokenSecureStorage
    {
        private readonly ISecureSettings settings;

        public OAuthTokenSecureStorage(ISecureSettings settings)
        {
            this.settings = settings;
        }

        public void SetTokens(string serviceId, IEnumerable<OAuthTokenDetails> tokens)
        {
            this.settings.AddOrUpdateValueEncrypted($"{serviceId}.Store", JsonConvert.SerializeObject(tokens));
        }

        public IEnumerable<OAuthTokenDetails> GetTokens(string serviceId)
        {
            return JsonConvert.DeserializeObject<IEnumerable<OAuthTokenDetails>>(this.settings.GetValueOrDefaultDecrypted($"{serviceId}.Store", JsonConvert.SerializeObject(Enumerable.Empty<OAuthTokenDetails>())));
        }
    }
}
