/*
 * Interface contracts for a radio directory model. Response roots pair a Head with a list of
 * entries, and the entities are browse bodies with nested children, stations, programs, schedule
 * slots and topics. Every property here has both a getter and a setter. Navigation goes through
 * async methods: BrowseInto on a body yields further bodies, and Describe on bodies, children and
 * schedule slots yields a station root. GetSchedule on a station yields schedule slots, and
 * GetTopics on a program yields topics. Browsing, schedules and topics come back as snapshots
 * rather than plain lists.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyreTro.TuneIn
{
    using CyreTro.MediaEndpoint.Support;

    /// <summary>
    /// Response root for program lists. It has the same Head-plus-Body shape as
    /// IExactResponse&lt;T&gt;, with T fixed to the concrete Program type rather than the IProgram
    /// interface.
    /// </summary>
    public interface IProgramRoot
    {
        Head Head
        {
            get;
            set;
        }
        List<Program> Body
        {
            get;
            set;
        }
    }
        
    /// <summary>
    /// Station counterpart of IProgramRoot, and the result type that every Describe method in this
    /// file returns.
    /// </summary>
    public interface IRadioRoot
    {
        Head Head
        {
            get;
            set;
        }
        List<Radio> Body
        {
            get;
            set;
        }
    }

    /// <summary>
    /// General response root whose entries are of the concrete Body type rather than IBody.
    /// </summary>
    public interface IResponse
    {
        Head Head
        {
            get;
            set;
        }

        List<Body> Body
        {
            get;
            set;
        }
    }

    /// <summary>
    /// A nested entry inside a browse body, since IBody.Children holds the concrete Child type.
    /// Bitrate and Reliability are its only numeric fields. Formats, now-playing text and the
    /// Preset mark are kept as strings, next to the separate isPreset flag.
    /// </summary>
    public interface IChild
    {
        string Type
        {
            get;
            set;
        }

        string Text
        {
            get;
            set;
        }

        string Link
        {
            get;
            set;
        }

        Int32 Bitrate
        {
            get;
            set;
        }

        Int32 Reliability
        {
            get;
            set;
        }

        string Id
        {
            get;
            set;
        }

        string Subtext
        {
            get;
            set;
        }
        string Genre
        {
            get;
            set;
        }

        string Formats
        {
            get;
            set;
        }

        string Show
        {
            get;
            set;
        }

        string Item
        {
            get;
            set;
        }

        string Image
        {
            get;
            set;
        }

        string CurrentTrack
        {
            get;
            set;
        }

        string NowPlaying
        {
            get;
            set;
        }

        string Preset
        {
            get;
            set;
        }

        string Playing
        {
            get;
            set;
        }

        bool isPreset
        {
            get;
            set;
        }

        /// <summary>
        /// Asynchronously yields a station root; IBody and ISchedule declare the same contract.
        /// </summary>
        Task<IRadioRoot> Describe();
    }

    /// <summary>
    /// A browse entry: a Key and Type alongside display text, link, image and now-playing fields,
    /// plus a list of nested children.
    /// </summary>
    public interface IBody
    {
        string Type
        {
            get;
            set;
        }

        string Text
        {
            get;
            set;
        }

        string Key
        {
            get;
            set;
        }

        string Id
        {
            get;
            set;
        }

        string Link
        {
            get;
            set;
        }

        String Image
        {
            get;
            set;
        }

        string Playing
        {
            get;
            set;
        }

        string CurrentTrack
        {
            get;
            set;
        }

        bool isPreset
        {
            get;
            set;
        }

        List<Child> Children
        {
            get;
            set;
        }
        /// <summary>
        /// Asynchronously yields a snapshot of further IBody entries, which is the step that lets
        /// browsing descend one level at a time.
        /// </summary>
        Task<ISnapshot<IBody>> BrowseInto();
        Task<IRadioRoot> Describe();
    }

    /// <summary>
    /// Interface for a response header with an integer Status and a Title.
    /// </summary>
    public interface IHead
    {
        Int32 Status
        {
            get;
            set;
        }

        string Title
        {
            get;
            set;
        }
    }

    /// <summary>
    /// A program with host, contact and language details. Its start is held both as Start and
    /// StartUTC, and a hasTopics flag sits next to GetTopics.
    /// </summary>
    public interface IProgram
    {
        string Title
        {
            get;
            set;
        }

        string Hosts
        {
            get;
            set;
        }

        string Id
        {
            get;
            set;
        }

        string Description
        {
            get;
            set;
        }

        string Link
        {
            get;
            set;
        }

        string Twitter
        {
            get;
            set;
        }

        string Location
        {
            get;
            set;
        }

        string Email
        {
            get;
            set;
        }

        string Phone
        {
            get;
            set;
        }

        DateTime Start
        {
            get;
            set;
        }

        DateTime StartUTC
        {
            get;
            set;
        }

        /// <summary>
        /// Duration is a string here, whereas ISchedule and ITopic hold it as an int.
        /// </summary>
        string Duration
        {
            get;
            set;
        }

        string Language
        {
            get;
            set;
        }

        string TuneInURL
        {
            get;
            set;
        }

        bool hasTopics
        {
            get;
            set;
        }

        bool isPreset
        {
            get;
            set;
        }

        /// <summary>
        /// Asynchronously yields a snapshot of ITopic entries.
        /// </summary>
        Task<ISnapshot<ITopic>> GetTopics();
    }

    /// <summary>
    /// A station with broadcast details (frequency, band, call sign, slogan, time zone), contact
    /// fields and the current track with its artist. A hasSchedule flag sits next to GetSchedule.
    /// </summary>
    public interface IRadio
    {
        string Text
        {
            get;
            set;
        }

        string Link
        {
            get;
            set;
        }

        Int32 Bitrate
        {
            get;
            set;
        }

        Int32 Reliability
        {
            get;
            set;
        }

        string Id
        {
            get;
            set;
        }

        string Subtext
        {
            get;
            set;
        }

        string Formats
        {
            get;
            set;
        }

        string Image
        {
            get;
            set;
        }

        string CurrentTrack
        {
            get;
            set;
        }

        string CurrentTrackArtist
        {
            get;
            set;
        }

        string Slogan
        {
            get;
            set;
        }

        string Frequency
        {
            get;
            set;
        }

        string Band
        {
            get;
            set;
        }

        string Location
        {
            get;
            set;
        }

        string Email
        {
            get;
            set;
        }
        string Phone {
            get;
            set;
        }

        string Language {
            get;
            set;
        }
        string TimeZone
        {
            get;
            set;
        }

        string Twitter
        {
            get;
            set;
        }
        string Address
        {
            get;
            set;
        }

        string CallSign
        {
            get;
            set;
        }

        string TuneInURL
        {
            get;
            set;
        }

        bool isPreset
        {
            get;
            set;
        }

        bool hasSchedule
        {
            get;
            set;
        }

        /// <summary>
        /// Asynchronously yields a snapshot of ISchedule slots.
        /// </summary>
        Task<ISnapshot<ISchedule>> GetSchedule();
    }
       
    /// <summary>
    /// One schedule slot: its start as both Start and StartUTC with a TimeZone string, and an int
    /// Duration. It carries a PresetId string instead of the isPreset flag that bodies, children,
    /// programs and stations use.
    /// </summary>
    public interface ISchedule
    {
        string Type
        {
            get;
            set;
        }

        string Title
        {
            get;
            set;
        }

        string Link
        {
            get;
            set;
        }

        string Id
        {
            get;
            set;
        }

        DateTime Start {
            get;
            set;
        }

        DateTime StartUTC {
            get;
            set;
        }

        int Duration
        {
            get;
            set;
        }

        string TimeZone {
            get;
            set;
        }

        String Image
        {
            get;
            set;
        }

        string PresetId
        {
            get;
            set;
        }

        string Convert();

        Task<IRadioRoot> Describe();
    }
        
    /// <summary>
    /// A program topic with no navigation methods of its own; StreamType and SubText are strings
    /// and Duration is an int.
    /// </summary>
    public interface ITopic
    {
        string Title
        {
            get;
            set;
        }

        string Link
        {
            get;
            set;
        }

        string Id
        {
            get;
            set;
        }

        string StreamType {
            get;
            set;
        }

        int Duration {
            get;
            set;
        }

        string SubText {
            get;
            set;
        }

        String Image
        {
            get;
            set;
        }
    }
}
