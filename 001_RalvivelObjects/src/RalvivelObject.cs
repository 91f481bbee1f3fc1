/*
 * Base of every parsed object; each one keeps an Id built from the token's id array of service id,
 * type string and item id. LoadFromJson reads that array, maps the type string to an
 * ERalvivelObjectType through kStringToObjectTypeLookup, and picks the concrete parser from
 * kConcreteItemParsers, which receives the Id and the same token. The extension class tests
 * objects by type and item id and performs checked casts, using kImplTypeToObjectTypeLookup to
 * match a class to its type value. The three tables must agree, so a new type needs an entry in
 * each.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json.Linq;

namespace Ralvivel.Objects
{
    internal abstract class RalvivelObject : IRalvivelObject
    {
        /// <summary>
        /// Key of the id array in every object token; FormButton also reads it to get a fallback
        /// button type.
        /// </summary>
        public const string kIdField = "id";

        /// <summary>
        /// The id must not be null, because ItemId, ServiceId and Type read through it with no
        /// check.
        /// </summary>
        protected RalvivelObject(Id id)
        {
            IdInternal = id;
        }


        #region Overrides
        public string ItemId => IdInternal.ItemId;
        public string ServiceId => IdInternal.ServiceId;
        public ERalvivelObjectType Type => IdInternal.Type;
        #endregion


        #region Concrete Types To/From
        /// <summary>
        /// Maps each object type to the parser for it. LoadFromJson indexes this table directly, so
        /// every type that Id can produce must have an entry or parsing throws.
        /// </summary>
        internal static readonly IReadOnlyDictionary<ERalvivelObjectType, Func<Id, JToken, IRalvivelObject>> kConcreteItemParsers =
            new Dictionary<ERalvivelObjectType, Func<Id, JToken, IRalvivelObject>>
            {
                { ERalvivelObjectType.AcccessToken, AccessToken.FromJson },
                { ERalvivelObjectType.Album, Album.FromJson },
                { ERalvivelObjectType.Artist, Artist.FromJson },
                { ERalvivelObjectType.Directory, Directory.FromJson },
                { ERalvivelObjectType.Error, Error.FromJson },
                { ERalvivelObjectType.Form, Form.FromJson },
                { ERalvivelObjectType.Genre, Genre.FromJson },
                { ERalvivelObjectType.Listing, Listing.FromJson },
                { ERalvivelObjectType.Message, Message.FromJson },
                { ERalvivelObjectType.Playlist, Playlist.FromJson },
                { ERalvivelObjectType.Program, Program.FromJson },
                { ERalvivelObjectType.Radio, Radio.FromJson },
                { ERalvivelObjectType.Track, Track.FromJson },
                { ERalvivelObjectType.Filter, Filter.FromJson },
                { ERalvivelObjectType.Language, Language.FromJson },
                { ERalvivelObjectType.Place, Place.FromJson },
                { ERalvivelObjectType.Network, Network.FromJson },
                { ERalvivelObjectType.Action, (id, json) => Action.FromJson(json) },
                { ERalvivelObjectType.Unknown, (id, json) => (IRalvivelObject) null }
            };
        #endregion


        #region Static Helpers
        /// <summary>
        /// Keys are lowercase and are matched after GetObjectTypeFrom lowercases the input. Several
        /// keys are each class's kTypeString, so changing one of those constants changes what the
        /// JSON must contain.
        /// </summary>
        internal static readonly IReadOnlyDictionary<string, ERalvivelObjectType> kStringToObjectTypeLookup =
            new Dictionary<string, ERalvivelObjectType>
            {
                { Listing.kTypeString, ERalvivelObjectType.Listing },
                { Directory.kTypeString, ERalvivelObjectType.Directory },
                { "radio", ERalvivelObjectType.Radio },
                { Album.kTypeString, ERalvivelObjectType.Album },
                { Artist.kTypeString, ERalvivelObjectType.Artist },
                { "track", ERalvivelObjectType.Track },
                { "playlist", ERalvivelObjectType.Playlist },
                { Form.kTypeString, ERalvivelObjectType.Form },
                { Error.kTypeString, ERalvivelObjectType.Error },
                { "program", ERalvivelObjectType.Program },
                { AccessToken.kTypeString, ERalvivelObjectType.AcccessToken },
                { Message.kTypeString, ERalvivelObjectType.Message },
                { Genre.kTypeString, ERalvivelObjectType.Genre },
                { Action.kTypeString, ERalvivelObjectType.Action },
                { Filter.kTypeString, ERalvivelObjectType.Filter },
                { "language", ERalvivelObjectType.Language },
                { Place.kTypeString, ERalvivelObjectType.Place },
                { Network.kTypeString, ERalvivelObjectType.Network },
            };


        /// <summary>
        /// As&lt;T&gt; indexes this table directly, so a class used with As&lt;T&gt; but missing
        /// here throws KeyNotFoundException rather than InvalidCastException.
        /// </summary>
        internal static readonly IReadOnlyDictionary<Type, ERalvivelObjectType> kImplTypeToObjectTypeLookup =
            new Dictionary<Type, ERalvivelObjectType>
            {
                { typeof(Listing), ERalvivelObjectType.Listing },
                { typeof(Directory), ERalvivelObjectType.Directory },
                { typeof(Radio), ERalvivelObjectType.Radio },
                { typeof(Album), ERalvivelObjectType.Album },
                { typeof(Artist), ERalvivelObjectType.Artist },
                { typeof(Track), ERalvivelObjectType.Track },
                { typeof(Playlist), ERalvivelObjectType.Playlist },
                { typeof(Form), ERalvivelObjectType.Form },
                { typeof(Error), ERalvivelObjectType.Error },
                { typeof(Program), ERalvivelObjectType.Program },
                { typeof(AccessToken), ERalvivelObjectType.AcccessToken },
                { typeof(Message), ERalvivelObjectType.Message },
                { typeof(Genre), ERalvivelObjectType.Genre },
                { typeof(Action), ERalvivelObjectType.Action },
                { typeof(Filter), ERalvivelObjectType.Filter },
                { typeof(Language), ERalvivelObjectType.Language },
                { typeof(Place), ERalvivelObjectType.Place },
                { typeof(Network), ERalvivelObjectType.Network }
            };


        /// <summary>
        /// The three-part identity of an object, taken from positions 0, 1 and 2 of the id array.
        /// </summary>
        internal class Id
        {
            public Id(IReadOnlyList<string> idArray)
            {
                // Fewer than three elements, or no array, gives the Unknown fallback, and elements
                // past the third are ignored. For example ["svc","album","42"] gives service svc,
                // type Album and item 42, while ["svc","album"] gives service Unknown, type
                // Unknown and a null item id.
                if (idArray != null && idArray.Count > 2)
                {
                    ServiceId = idArray[0];
                    Type = GetObjectTypeFrom(idArray[1]);
                    ItemId = idArray[2];
                }
                else
                {
                    ServiceId = "Unknown";
                    Type = ERalvivelObjectType.Unknown;
                    ItemId = null;
                }
            }

            /// <summary>
            /// Builds an Id from parts already known, with no lookup or validation.
            /// </summary>
            public Id(string serviceId, ERalvivelObjectType type, string itemId)
            {
                ServiceId = serviceId;
                Type = type;
                ItemId = itemId;
            }

            public string ServiceId { get; }
            public ERalvivelObjectType Type { get; }
            public string ItemId { get; }


            #region From
            /// <summary>
            /// Always returns an Id; a missing, null or non-array id yields the Unknown fallback.
            /// </summary>
            public static Id FromJson(JToken json) => new Id(ParseRalvivelIdArray(json));
            #endregion
        }


        private Id IdInternal { get; }


        private static IReadOnlyList<string> ParseRalvivelIdArray(JToken json)
        {
            // A null token, a missing id key or a non-array value all give an empty array, which
            // the Id constructor treats as Unknown.
            if (json == null)
                return Array.Empty<string>();

            var serviceIdArrayToken = json[kIdField];

            if (serviceIdArrayToken == null ||
                serviceIdArrayToken.Type != JTokenType.Array)
                return Array.Empty<string>();

            // ToArray materialises the lazy Values<string> sequence, so the Id constructor can
            // read its Count and index it.
            var arrayOfStrings = (serviceIdArrayToken as JArray).Values<string>();

            return arrayOfStrings.ToArray();
        }

        /// <summary>
        /// The lookup is case-insensitive because the input is lowercased first; an empty or
        /// unlisted type string maps to Unknown instead of throwing.
        /// </summary>
        private static ERalvivelObjectType GetObjectTypeFrom(string typeStr)
        {
            if (string.IsNullOrEmpty(typeStr))
                return ERalvivelObjectType.Unknown;

            ERalvivelObjectType type;
            return kStringToObjectTypeLookup.TryGetValue(typeStr.ToLower(), out type)
                        ? type
                        : ERalvivelObjectType.Unknown;
        }


        /// <summary>
        /// Parses the id, builds the Id, indexes kConcreteItemParsers by its type and runs that
        /// parser on the whole token. Unknown maps to a parser that returns null, so a token with a
        /// missing or unrecognised type yields null. The list and collection helpers then turn that
        /// null into a null result for the whole collection.
        /// </summary>
        public static IRalvivelObject LoadFromJson(JToken json)
        {
            var idArray = ParseRalvivelIdArray(json);
            var id = new Id(idArray);
            var parser = kConcreteItemParsers[id.Type];
            return parser.Invoke(id, json);
        }
        #endregion
    }


    #region Extensions
    public static class RalvivelObjectExtensions
    {
        /// <summary>
        /// Relies on interface implementation rather than the type tables, so it returns false for
        /// null and for any object that is not browsable.
        /// </summary>
        public static bool IsBrowsable(this IRalvivelObject obj) => obj.AsBrowsable() != null;

        /// <summary>
        /// Matches an error whose item id is exactly authentication or authorization. Is makes this
        /// false for a null object, as with the other predicates below.
        /// </summary>
        public static bool IsAuthenticationError(this IRalvivelObject obj) =>
            obj.Is(ERalvivelObjectType.Error) &&
                (obj.ItemId == "authentication" || obj.ItemId == "authorization");

        public static bool IsSearchEndpoint(this IRalvivelObject obj) =>
            obj.Is(ERalvivelObjectType.Directory) && obj.ItemId == "search";

        public static bool IsLogoutEndpoint(this IRalvivelObject obj) =>
            obj.Is(ERalvivelObjectType.Directory) && obj.ItemId == "logout";

        public static bool IsLoginForm(this IRalvivelObject obj) =>
            obj.Is(ERalvivelObjectType.Form) && obj.ItemId == "login";

        public static bool IsRootListing(this IRalvivelObject obj) =>
            obj.Is(ERalvivelObjectType.Listing) && obj.ItemId == "index";

        /// <summary>
        /// Each As method throws InvalidCastException when the object is null or its Id type
        /// differs; for example, AsTrack on an object whose id type is album throws.
        /// </summary>
        public static IForm AsForm(this IRalvivelObject obj) => obj.As<Form>();
        public static IError AsError(this IRalvivelObject obj) => obj.As<Error>();
        public static IDirectory AsDirectory(this IRalvivelObject obj) => obj.As<Directory>();
        public static IAlbum AsAlbum(this IRalvivelObject obj) => obj.As<Album>();
        public static IArtist AsArtist(this IRalvivelObject obj) => obj.As<Artist>();
        public static IPlaylist AsPlaylist(this IRalvivelObject obj) => obj.As<Playlist>();
        public static IListing AsListing(this IRalvivelObject obj) => obj.As<Listing>();
        public static ITrack AsTrack(this IRalvivelObject obj) => obj.As<Track>();
        public static IRadio AsRadio(this IRalvivelObject obj) => obj.As<Radio>();
        public static IProgram AsProgram(this IRalvivelObject obj) => obj.As<Program>();
        public static IGenre AsGenre(this IRalvivelObject obj) => obj.As<Genre>();
        public static IFilter AsFilter(this IRalvivelObject obj) => obj.As<Filter>();
        public static ILanguage AsLanguage(this IRalvivelObject obj) => obj.As<Language>();
        public static IPlace AsPlace(this IRalvivelObject obj) => obj.As<Place>();
        public static INetwork AsNetwork(this IRalvivelObject obj) => obj.As<Network>();

        /// <summary>
        /// Unlike the As methods, this never throws; it returns null for a null or non-browsable
        /// object.
        /// </summary>
        public static IBrowsableRalvivelObject AsBrowsable(this IRalvivelObject obj) =>
            obj as IBrowsableRalvivelObject;

        internal static AccessToken AsAccessToken(this IRalvivelObject obj) =>
            obj.As<AccessToken>();
        
        internal static Message AsMessage(this IRalvivelObject obj) =>
            obj.As<Message>();


        /// <summary>
        /// Compares only the enum from the object's Id, not its runtime class.
        /// </summary>
        internal static bool Is(this IRalvivelObject obj, ERalvivelObjectType type) =>
            obj != null ? obj.Type == type : false;


        internal static T As<T>(this IRalvivelObject obj)
            where T : RalvivelObject
        {
            // Two steps. First the Id's type must equal the enum registered for T, else
            // InvalidCastException, which also covers null since Is is then false. Then as T
            // returns null if the runtime class still differs.
            if (!obj.Is(RalvivelObject.kImplTypeToObjectTypeLookup[typeof(T)]))
                throw new InvalidCastException();

            return obj as T;
        }
    }
    #endregion
}
