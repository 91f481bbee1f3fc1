/*
 * Defines the shared shapes of guide responses: a Head with a title and status, Body entries that
 * can hold Child entries, and envelopes that pair a Head with a list of bodies. After parsing,
 * Body.Deserialize attaches the client to itself and, when Children is present, to each child.
 * BrowseInto and Describe on Body and Child depend on that client. Response and ExactResponse<T>
 * only carry data and label themselves by the head's title.
 */
using Newtonsoft.Json;
using CyreTro.MediaEndpoint.Support;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyreTro.TuneIn
{
    public class Head : IHead
    {
        public string Title { get; set; }
        public int Status { get; set; }

        public override string ToString()
        {
            return string.Format("Head ({0} : {1})", Title, Status);
        }

    }


    public class Body : IBody, IDeserializable<TuneInClient>
    {
        public string Type { get; set; }
        [JsonProperty(PropertyName ="guide_id")]
        public string Id { get; set; }
        public string Text { get; set; }
        [JsonProperty(PropertyName ="URL")]
        public string Link { get; set; }
        public string Key { get; set; }
        public string Image { get; set; }
        [JsonProperty(PropertyName = "current_track")]
        public string CurrentTrack { get; set; }
        [JsonProperty(PropertyName = "is_preset")]
        public bool isPreset { get; set; }
        /// <summary>
        /// Unlike Child, which maps now_playing_id to NowPlaying, this property has no JSON
        /// attribute and is matched by name. ChildToBody fills it from a child's NowPlaying.
        /// </summary>
        public string Playing { get; set; }
        public List<Child> Children { get; set; }

        public override string ToString()
        {
            return string.Format("Body ({0})", Text);
        }

        public Task<ISnapshot<IBody>> BrowseInto()
        {
            // Returns a null task, not a completed one, when there is no link, so callers must
            // check for null before awaiting.
            if (Link == null) return null;

            return Client.BrowseIntoBody(Link, Client.CancellationToken);
        }

        public Task<IRadioRoot> Describe()
        {
            return Client.DescribeRadio(Id, Client.CancellationToken);
        }

        public TuneInClient Client { get; set; }

        public void Deserialize(TuneInClient aClient)
        {
            Client = aClient;

            // Children stays null when the JSON has no children array, and this check keeps the
            // foreach from throwing NullReferenceException.
            if(Children != null)
            {
                foreach(Child child in Children)
                {
                    child.Deserialize(aClient);
                }
            }
        }
    }

    public class Child : IChild, IDeserializable<TuneInClient>
    {

        public string Type { get; set; }
        [JsonProperty(PropertyName ="guide_id")]
        public string Id { get; set; }
        public string Text { get; set; }
        [JsonProperty(PropertyName = "URL")]
        public string Link { get; set; }
        public int Bitrate { get; set; }
        public int Reliability { get; set; }
        public string Subtext { get; set; }
        public string Formats { get; set; }
        public string Item { get; set; }
        public string Image { get; set; }
        public string Playing { get; set; }
        [JsonProperty(PropertyName = "genre_id")]
        public string Genre { get; set; }
        [JsonProperty(PropertyName = "show_id")]
        public string Show { get; set; }
        [JsonProperty(PropertyName = "current_track")]
        public string CurrentTrack { get; set; }
        [JsonProperty(PropertyName = "now_playing_id")]
        public string NowPlaying { get; set; }
        [JsonProperty(PropertyName = "preset_id")]
        public string Preset { get; set; }
        [JsonProperty(PropertyName = "is_preset")]
        public bool isPreset { get; set; }

        public override string ToString()
        {
            return string.Format("Child ({0})", Text);
        }

        /// <summary>
        /// Calls DescribeRadio with this child's guide id. Deserialize must have set Client first,
        /// or this throws NullReferenceException.
        /// </summary>
        public Task<IRadioRoot> Describe()
        {
            return Client.DescribeRadio(Id, Client.CancellationToken);
        }

        public TuneInClient Client { get; set; }

        public void Deserialize(TuneInClient aClient)
        {
            Client = aClient; 
        }
    }

    class Response : IResponse
    {
        public Head Head { get; set; }

        public List<Body> Body { get; set; }

        public override string ToString()
        {
            // Dereferences Head, so a response without a head throws here.
            return string.Format("Root ({0})", Head.Title);
        }

    }


    class ExactResponse<T> : IExactResponse<T>
    {
        public Head Head { get; set; }

        public List<T> Body { get; set; }

        public override string ToString()
        {
            // typeof(T).ToString() gives the full type name, e.g. CyreTro.TuneIn.Radio for
            // ExactResponse<Radio>.
            return string.Format("Root<{0}> ({1})", typeof(T).ToString(), Head.Title);
        }

    }
}
