/*
 * Navigation parameter objects for the app's views: a base class with Id, ParentId, Title and
 * animation and replay flags, and subclasses that add service, media endpoint, tab, search and
 * room fields. Clone builds a fresh instance of the same concrete type and fills it through a
 * CloneFrom chain in which each level first calls its base and then copies its own fields. Merge
 * copies only flags and selection state from another instance, never identity fields such as Id,
 * ParentId or Title. ToString builds log text by appending each level's fields to the base text.
 * An extension groups media endpoint types, and a helper serializes parameters through MvvmCross's
 * IMvxJsonConverter.
 */
using Kazoo.Core;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using CyreTro.Os.App;
using System.Collections.Generic;

namespace Kazoo.Core.Models
{
    public class NavigationParameters : INavigationParameters
    {
        public NavigationParameters()
        {
            // Each instance gets a new GUID, and CloneFrom does not copy Id, so a clone has a
            // different Id from its original.
            Id = System.Guid.NewGuid().ToString();
        }

        public virtual INavigationParameters Clone()
        {
            // Returns the new object, not this; the original is only read.
            return new NavigationParameters().CloneFrom(this);
        }

        /// <summary>
        /// Copies every base field except Id. Subclasses declare their own CloneFrom overload, not
        /// an override; overload resolution on the argument's static type picks the most derived
        /// one, and base.CloneFrom reaches this one.
        /// </summary>
        protected NavigationParameters CloneFrom(NavigationParameters aOriginal)
        {
            ParentId = aOriginal.ParentId;
            Title = aOriginal.Title;
            PreventNavigateDownOnFirstItem = aOriginal.PreventNavigateDownOnFirstItem;
            PreventAnimationOnClose = aOriginal.PreventAnimationOnClose;
            PreventAnimationOnOpen = aOriginal.PreventAnimationOnOpen;
            IsReplayed = aOriginal.IsReplayed;
            return this;
        }

        /// <summary>
        /// Only the four flags are taken over; Id, ParentId and Title keep this instance's values.
        /// </summary>
        public virtual void Merge(INavigationParameters aParams)
        {
            PreventAnimationOnOpen = aParams.PreventAnimationOnOpen;
            PreventAnimationOnClose = aParams.PreventAnimationOnClose;
            PreventNavigateDownOnFirstItem = aParams.PreventNavigateDownOnFirstItem;
            IsReplayed = aParams.IsReplayed;
        }

        public string ParentId { get; set; }
        public string Id { get; set; }
        public string Title { get; set; }
        public bool PreventNavigateDownOnFirstItem { get; set; }
        public bool PreventAnimationOnClose { get; set; }
        public bool PreventAnimationOnOpen { get; set; }
        public bool IsReplayed { get; set; }

        override public string ToString()
        {
            return string.Format("{0} - Id:{1}, ParentId:{2}, Title:{3}, PreventNavigateDownOnFirstItem:{4}, PreventAnimationOnClose:{5}, PreventAnimationOnOpen:{6}, IsReplayed:{7}",
                GetType().Name, Id, ParentId, Title, PreventNavigateDownOnFirstItem, PreventAnimationOnClose, PreventAnimationOnOpen, IsReplayed);
        }

    }

    /// <summary>
    /// Adds ServiceId, which the overridden Clone carries over.
    /// </summary>
    public class StreamingServiceNavigationParameters : NavigationParameters, IStreamingServiceNavigationParameters
    {
        public StreamingServiceNavigationParameters()
        {
        }

        public override INavigationParameters Clone()
        {
            return new StreamingServiceNavigationParameters().CloneFrom(this);
        }

        protected StreamingServiceNavigationParameters CloneFrom(StreamingServiceNavigationParameters aOriginal)
        {
            base.CloneFrom(aOriginal);
            ServiceId = aOriginal.ServiceId;
            return this;
        }

        public string ServiceId { get; set; }

        override public string ToString()
        {
            return string.Format("{0}, ServiceId:{1}", base.ToString(), ServiceId);
        }

    }

    public class MediaEndpointNavigationParameters : NavigationParameters, IMediaEndpointNavigationParameters
    {
        public MediaEndpointNavigationParameters()
        {
            // Starts at -1 rather than 0; Clone and Merge both carry it over.
            SelectedIndex = -1;
        }

        public override INavigationParameters Clone()
        {
            return new MediaEndpointNavigationParameters().CloneFrom(this);
        }

        protected MediaEndpointNavigationParameters CloneFrom(MediaEndpointNavigationParameters aOriginal)
        {
            base.CloneFrom(aOriginal);
            MediaEndpointId = aOriginal.MediaEndpointId;
            DatumJson = aOriginal.DatumJson;
            MediaEndpointType = aOriginal.MediaEndpointType;
            SelectedDatumJson = aOriginal.SelectedDatumJson;
            SelectedIndex = aOriginal.SelectedIndex;

            return this;
        }

        public string MediaEndpointId { get; set; }
        public string DatumJson { get; set; }
        public MediaEndpointType MediaEndpointType { get; set; }
        public string SelectedDatumJson { get; set; }
        public int SelectedIndex { get; set; }
        public IEnumerable<string> TabContent { get; set; }

        /// <summary>
        /// Takes the datum JSON and the selection from any media endpoint parameters, but keeps
        /// MediaEndpointId and MediaEndpointType.
        /// </summary>
        public override void Merge(INavigationParameters aParams)
        {
            base.Merge(aParams);

            if (aParams is IMediaEndpointNavigationParameters)
            {
                var Params = aParams as IMediaEndpointNavigationParameters;
                DatumJson = Params.DatumJson;
                SelectedIndex = Params.SelectedIndex;
                SelectedDatumJson = Params.SelectedDatumJson;
            }
        }

        /// <summary>
        /// Logs datum Ids instead of whole JSON when a model can be resolved. Each field falls back
        /// to its raw JSON when no IModel is registered, TagManager is null, or the JSON yields no
        /// datum.
        /// </summary>
        override public string ToString()
        {
            var datumId = DatumJson;
            var selectedDatumId = SelectedDatumJson;
            var tabContent = string.Empty;

            IModel model;

            if (Mvx.TryResolve(out model))
            {
                var tagManager = model.TagManager;

                if (tagManager != null)
                {
                    // Done separately for DatumJson and SelectedDatumJson, so one field can show
                    // an Id while the other shows raw JSON.
                    var datum = tagManager.DeserializeDatum(DatumJson);

                    if (datum != null)
                    {
                        datumId = datum.Id;
                    }

                    datum = tagManager.DeserializeDatum(SelectedDatumJson);

                    if (datum != null)
                    {
                        selectedDatumId = datum.Id;
                    }
                }
            }

            if (TabContent != null)
            {
                // TabContent entries joined with semicolons, e.g. ["a","b"] gives "a;b"; empty
                // when TabContent is null.
                tabContent = string.Join(";", TabContent);
            }

            return string.Format("{0}, MediaEndpointId:{1}, DatumId:{2}, MediaEndpointType:{3}, SelectedDatumId:{4}, SelectedIndex:{5}, TabContent:{6}",
                base.ToString(), MediaEndpointId, datumId, MediaEndpointType, selectedDatumId, SelectedIndex, tabContent);
        }
    }

    public class TabbedNavigationParameters : NavigationParameters, ITabbedNavigationParameters
    {
        public TabbedNavigationParameters()
        {
        }

        public override INavigationParameters Clone()
        {
            return new TabbedNavigationParameters().CloneFrom(this);
        }

        /// <summary>
        /// Only Selected is merged from tabbed parameters; TagId stays as it is.
        /// </summary>
        public override void Merge(INavigationParameters aParams)
        {
            base.Merge(aParams);

            if (aParams is ITabbedNavigationParameters)
            {
                Selected = (aParams as ITabbedNavigationParameters).Selected;
            }
        }

        protected TabbedNavigationParameters CloneFrom(TabbedNavigationParameters aOriginal)
        {
            base.CloneFrom(aOriginal);
            TagId = aOriginal.TagId;
            Selected = aOriginal.Selected;
            return this;
        }

        public uint TagId { get; set; }
        public bool Selected { get; set; }

        override public string ToString()
        {
            return string.Format("{0}, TagId:{1}, Selected:{2}", base.ToString(), TagId, Selected);
        }

    }

    /// <summary>
    /// Derives from the media endpoint parameters, so it declares TagId and Selected itself rather
    /// than inheriting them from TabbedNavigationParameters.
    /// </summary>
    public class MediaEndpointTabbedNavigationParameters : MediaEndpointNavigationParameters, ITabbedNavigationParameters
    {
        public MediaEndpointTabbedNavigationParameters()
        {
        }

        public override INavigationParameters Clone()
        {
            return new MediaEndpointTabbedNavigationParameters().CloneFrom(this);
        }

        protected MediaEndpointTabbedNavigationParameters CloneFrom(MediaEndpointTabbedNavigationParameters aOriginal)
        {
            // Resolves to MediaEndpointNavigationParameters.CloneFrom, which in turn copies the
            // base fields, so all three levels are filled.
            base.CloneFrom(aOriginal);
            TagId = aOriginal.TagId;
            Selected = aOriginal.Selected;
            return this;
        }

        /// <summary>
        /// Merges the media endpoint fields first, then Selected from any tabbed parameters.
        /// </summary>
        public override void Merge(INavigationParameters aParams)
        {
            base.Merge(aParams);

            if (aParams is ITabbedNavigationParameters)
            {
                Selected = (aParams as ITabbedNavigationParameters).Selected;
            }
        }

        public uint TagId { get; set; }
        public bool Selected { get; set; }

        override public string ToString()
        {
            return string.Format("{0}, TagId:{1}, Selected:{2}", base.ToString(), TagId, Selected);
        }

    }

    public class MediaEndpointSearchTabbedNavigationParameters : MediaEndpointTabbedNavigationParameters, ISearchTabbedNavigationParameters
    {
        public MediaEndpointSearchTabbedNavigationParameters()
        {
        }

        public override INavigationParameters Clone()
        {
            return new MediaEndpointSearchTabbedNavigationParameters().CloneFrom(this);
        }

        protected MediaEndpointSearchTabbedNavigationParameters CloneFrom(MediaEndpointSearchTabbedNavigationParameters aOriginal)
        {
            // Fills the tabbed, media endpoint and base levels before copying the search fields.
            base.CloneFrom(aOriginal);
            TileId = aOriginal.TileId;
            Search = aOriginal.Search;
            PresentationHintSimpleView = aOriginal.PresentationHintSimpleView;
            return this;
        }

        public string TileId { get; set; }
        public string Search { get; set; }
        public bool PresentationHintSimpleView { get; set; }

        override public string ToString()
        {
            return string.Format("{0}, TileId:{1}, Search:{2}, PresentationHintSimpleView:{3}",
                base.ToString(), TileId, Search, PresentationHintSimpleView);
        }

    }

    public class RoomNavigationParameters : NavigationParameters, IRoomNavigationParameters
    {
        public RoomNavigationParameters()
        {
        }

        public override INavigationParameters Clone()
        {
            return new RoomNavigationParameters().CloneFrom(this);
        }

        protected RoomNavigationParameters CloneFrom(RoomNavigationParameters aOriginal)
        {
            base.CloneFrom(aOriginal);
            RoomName = aOriginal.RoomName;
            return this;
        }

        public string RoomName { get; set; }

        override public string ToString()
        {
            return string.Format("{0}, RoomName:{1}", base.ToString(), RoomName);
        }

    }

    static public class MediaEndpointTypeExtensions
    {
        /// <summary>
        /// True for Device, UPnP, KazooServer and Itunes; any other value, including ones added to
        /// the enum later, returns false.
        /// </summary>
        static public bool IsMyMusicEndpoint(this MediaEndpointType aMediaEndpointType)
        {
            switch (aMediaEndpointType)
            {
                case MediaEndpointType.Device:
                case MediaEndpointType.UPnP:
                case MediaEndpointType.KazooServer:
                case MediaEndpointType.Itunes:
                    return true;
            }

            return false;
        }
    }

    static internal class NavigationParameterSerialization
    {
        /// <summary>
        /// Each call resolves the JSON converter from the Mvx container, so one must be registered
        /// before use.
        /// </summary>
        static public TNavigationParameters Deserialize<TNavigationParameters>(string aSerializedParameters)
            where TNavigationParameters : INavigationParameters
        {
            return Mvx.Resolve<IMvxJsonConverter>().DeserializeObject<TNavigationParameters>(aSerializedParameters);
        }

        static public INavigationParameters Deserialize(System.Type aType, string aSerializedParameters)
        {
            // The 'as' cast returns null when aType does not implement INavigationParameters,
            // instead of throwing.
            return Mvx.Resolve<IMvxJsonConverter>().DeserializeObject(aType, aSerializedParameters) as INavigationParameters;
        }

        static public string Serialize(object aParameters)
        {
            return Mvx.Resolve<IMvxJsonConverter>().SerializeObject(aParameters);
        }
    }

}
