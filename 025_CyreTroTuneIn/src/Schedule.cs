/*
 * Represents one schedule slot of a radio station parsed from JSON and renders it as a line of
 * text. Convert formats StartUTC on a 12-hour clock and appends an HTML line break. Describe asks
 * the attached client for the station's details by Id.
 */
using Newtonsoft.Json;
using CyreTro.MediaEndpoint.Support;
using System;
using System.Threading.Tasks;

namespace CyreTro.TuneIn
{
    class Schedule : ISchedule, IDeserializable<TuneInClient>
    {
        public string Type { get; set; }
        [JsonProperty(PropertyName = "guide_id")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "tz")]
        public string TimeZone { get; set; }
        [JsonProperty(PropertyName = "text")]
        public string Title { get; set; }
        [JsonProperty(PropertyName = "URL")]
        public string Link { get; set; }
        public string Image { get; set; }
        [JsonProperty(PropertyName = "start_UTC")]
        public DateTime StartUTC { get; set; }
        public DateTime Start { get; set; }
        public int Duration { get; set; }
        public string PresetId { get; set; }

        public TuneInClient Client { get; set; }

        public void Deserialize(TuneInClient aClient)
        {
            Client = aClient;
        }

        public Task<IRadioRoot> Describe()
        {
            return Client.DescribeRadio(Id, Client.CancellationToken);
        }

        public override string ToString()
        {
            return string.Format("Radio Schedule ({0})", Title);
        }

        public string Convert()
        {
            // This text is the placeholder that Radio creates when no schedule exists. It is
            // returned unformatted, so the two strings must stay identical.
            if (Title == "No schedule information available for this station.") return Title;

            DateTime dTime = this.StartUTC;

            // Hours 12 to 23 map to 12, 1, ..., 11 with PM; for example, 13:05 becomes "01:05PM
            // UTC".
            int hour = dTime.TimeOfDay.Hours >= 12 ? (dTime.TimeOfDay.Hours - 12 == 0 ? 12 : dTime.TimeOfDay.Hours - 12) : dTime.TimeOfDay.Hours;
            string ampm = dTime.TimeOfDay.Hours >= 12 ? "PM" : "AM";
            string ConvertedTime = string.Format("{0}:{1}{2} UTC", hour.ToString("00"), dTime.TimeOfDay.Minutes.ToString("00"), ampm);

            return String.Format("{0} - {1}<br>", ConvertedTime, Title);
            
        }

    }
}
