/*
 * Models a station description response and fetches a station's schedule. RadioRoot.Deserialize
 * passes the client down to every Radio in Body, which must be non-null. Radio maps the JSON
 * fields onto its properties. GetSchedule uses the attached client to load the schedule. It
 * substitutes a single placeholder entry when the station's schedule flag is false or the fetch
 * returns nothing.
 */
using Newtonsoft.Json;
using CyreTro.MediaEndpoint.Support;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyreTro.TuneIn
{
    public class RadioRoot : IRadioRoot, IDeserializable<TuneInClient>
    {
        public Head Head { get; set; }

        public List<Radio> Body { get; set; }

        public TuneInClient Client { get; set; }

        public void Deserialize(TuneInClient aClient)
        {
            Client = aClient;

            foreach(Radio radio in Body)
            {
                radio.Deserialize(aClient);
            }
        }
    }

    public class Radio : IRadio, IDeserializable<TuneInClient>
    {
        [JsonProperty(PropertyName = "detail_url")]
        public string TuneInURL { get; set; }
        public string Subtext { get; set; }
        [JsonProperty(PropertyName = "url")]
        public string Link { get; set; }
        [JsonProperty(PropertyName ="logo") ]
        public string Image { get; set; }
        [JsonProperty(PropertyName = "tz")]
        public string TimeZone { get; set; }
        public int Bitrate { get; set; }
        public int Reliability { get; set; }
        [JsonProperty(PropertyName = "description")]
        public string Text { get; set; }
        public string Formats { get; set; }
        public string Slogan { get; set; }
        [JsonProperty(PropertyName = "mailing_address")]
        public string Address { get; set; }
        public string Frequency { get; set; }
        public string Band { get; set; }
        public string Location { get; set; }
        [JsonProperty(PropertyName = "twitter_id")]
        public string Twitter { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Language { get; set; }
        [JsonProperty(PropertyName = "current_song")]
        public string CurrentTrack { get; set; }
        [JsonProperty(PropertyName = "current_artist")]
        public string CurrentTrackArtist { get; set; }
        [JsonProperty(PropertyName = "guide_id")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "call_sign")]
        public string CallSign { get; set; }
        [JsonProperty(PropertyName = "is_preset")]
        public bool isPreset { get; set; }
        [JsonProperty(PropertyName = "has_schedule")]
        public bool hasSchedule { get; set; }

        public override string ToString()
        {
            // Frequency and Band are joined with no separator, e.g. "Radio (KXYZ | 101.5FM)".
            return string.Format("Radio ({0} | {1}{2})", CallSign, Frequency, Band);
        }

        public TuneInClient Client { get; set; }

        public void Deserialize(TuneInClient aClient)
        {
            Client = aClient;
        }

        public Task<ISnapshot<ISchedule>> GetSchedule()
        {
            // With NotOnCanceled, a canceled fetch cancels the continuation, so the returned task
            // ends canceled and this lambda does not run. A faulted fetch still runs it, and
            // t.Result then throws an AggregateException.
            if(hasSchedule == true) return Client.GetRadioSchedule(Id, Client.CancellationToken).ContinueWith((t) => 
            {
                if(t.Result.Total == 0) return CreateNoScheduleInfo(); 

                return t.Result;
            }, Client.CancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
           else return Task.FromResult(CreateNoScheduleInfo());
        }

        /// <summary>
        /// The title is the exact string Schedule.Convert checks for, so changing it here breaks
        /// the unformatted pass-through there. Id, StartUTC and Client stay at their defaults.
        /// </summary>
        private ISnapshot<ISchedule> CreateNoScheduleInfo()
        {
            return new ListSnapshot<ISchedule>(new List<ISchedule>() { new Schedule() { Title = "No schedule information available for this station." } });
        }
    }
}
