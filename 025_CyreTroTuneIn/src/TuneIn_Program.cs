/*
 * Models a program listing response and fetches each program's podcast topics. After JSON parsing,
 * ProgramRoot.Deserialize gives the client to itself and to every Program, and GetTopics needs
 * that client to send its request. GetTopics never completes with an empty snapshot: a program
 * without topics, or a fetch that returns none, yields a single "No podcasts available" entry.
 */
using Newtonsoft.Json;
using CyreTro.MediaEndpoint.Support;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyreTro.TuneIn
{
    public class ProgramRoot : IProgramRoot, IDeserializable<TuneInClient>
    {
        public Head Head { get; set; }

        public List<Program> Body { get; set; }

        public TuneInClient Client { get; set; }

        public void Deserialize(TuneInClient aClient)
        {
            Client = aClient;

            // Body must be non-null here; a response without a body makes the foreach throw
            // NullReferenceException.
            foreach(Program program in Body)
            {
                program.Deserialize(aClient);
            }
        }

    }

    public class Program : IProgram, IDeserializable<TuneInClient>
    {
        public string Title { get; set; }
        public string Hosts { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Language { get; set; }
        public DateTime Start { get; set; }
        public string Duration { get; set; }
        [JsonProperty(PropertyName = "twitter_id")]
        public string Twitter { get; set; }
        [JsonProperty(PropertyName = "guide_id")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "url")]
        public string Link { get; set; }
        [JsonProperty(PropertyName = "start_utc")]
        public DateTime StartUTC { get; set; }
        [JsonProperty(PropertyName = "is_preset")]
        public bool isPreset { get; set; }
        [JsonProperty(PropertyName = "has_topics")]
        public bool hasTopics { get; set; }
        [JsonProperty(PropertyName = "detail_url")]
        public string TuneInURL { get; set; }

        public TuneInClient Client { get; set; }

        public void Deserialize(TuneInClient aClient)
        {
            Client = aClient;
        }

        public Task<ISnapshot<ITopic>> GetTopics()
        {
            // GetAwaiter().GetResult() rethrows the fetch's own exception instead of wrapping it
            // in an AggregateException.
            if(hasTopics == true) return Client.GetProgramTopics(Id, Client.CancellationToken).ContinueWith((t) =>
              {
                  ISnapshot<ITopic> snap = t.GetAwaiter().GetResult();

                  if(snap.Total == 0) return CreateNoTopicsSnapshot();
                  else return snap;
              }, Client.CancellationToken, TaskContinuationOptions.None, TaskScheduler.Default);
            else return Task.FromResult(CreateNoTopicsSnapshot());
        }

        /// <summary>
        /// The placeholder's Id is an empty string, which IsEpisode and the other string id checks
        /// reject. Its SubText is empty and its Duration is 0.
        /// </summary>
        private ISnapshot<ITopic> CreateNoTopicsSnapshot() => new ListSnapshot<ITopic>(new List<ITopic>() { new Topic() {Title = "No podcasts available", Id = string.Empty, SubText = string.Empty, Duration = 0 } });

        public override string ToString() => string.Format("Program ({0})", Title);
    }

   
}
