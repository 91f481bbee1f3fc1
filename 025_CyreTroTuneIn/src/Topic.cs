/*
 * Carries one podcast topic parsed from JSON, mapping text, URL, guide_id, topic_duration,
 * stream_type and subtext onto properties. Deserialize only stores the client. Program also builds
 * a Topic directly as its no-podcasts placeholder, and that topic's Client stays null.
 */
using Newtonsoft.Json;
using CyreTro.MediaEndpoint.Support;
using System;

namespace CyreTro.TuneIn
{
    class Topic : ITopic, IDeserializable<TuneInClient>
    {
        public string Image { get; set; }
        [JsonProperty(PropertyName = "text")]
        public string Title { get; set; }
        [JsonProperty(PropertyName ="URL")]
        public string Link { get; set; }
        [JsonProperty(PropertyName ="guide_id")]
        public string Id { get; set; }
        /// <summary>
        /// Parsed as a whole number; the placeholder topic uses 0.
        /// </summary>
        [JsonProperty(PropertyName ="topic_duration")]
        public int Duration { get; set; }
        [JsonProperty(PropertyName ="stream_type")]
        public string StreamType { get; set; }
        [JsonProperty(PropertyName ="subtext")]
        public string SubText { get; set; }
        public TuneInClient Client { get; set; }

        public void Deserialize(TuneInClient aClient)
        {
            Client = aClient;    
        }

        public override string ToString()
        {
            return String.Format("Topic ({0})", Title);
        }
    }
}
