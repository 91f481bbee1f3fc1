/*
 * Holds one user folder parsed from JSON, mapping text, url, guide_id and is_default onto its
 * properties, and keeps the client handed in by Deserialize.
 */
using Newtonsoft.Json;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.TuneIn
{
    class Folder : IFolder, IDeserializable<TuneInClient>
    {
        [JsonProperty(PropertyName ="text")]
        public string Name { get; set; }
        
        [JsonProperty(PropertyName ="url")]
        public string Link { get; set; }
        
        [JsonProperty(PropertyName ="guide_id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName ="is_default")]
        public bool isDefault { get; set; }

        public TuneInClient Client { get; set; }

        /// <summary>
        /// Evaluates to null, so comparing a folder id against Empty is a null check.
        /// </summary>
        public static string Empty => null;

        public void Deserialize(TuneInClient aClient)
        {
            Client = aClient;
        }

        public override string ToString()
        {
            return string.Format("Folder ({0} | {1})", Name, Id);
        }
    }
}
