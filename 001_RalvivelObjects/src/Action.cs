/*
 * Reads an action's title and url from a JSON token and adds predicates that classify an action by
 * its item id, such as favouriting or editing playlists.
 */
using Newtonsoft.Json.Linq;

namespace Ralvivel.Objects
{
    internal class Action : RalvivelObject, IAction
    {
        public const string kTypeString = "action";

        private static class Fields
        {
            public const string Title = "title";
            public const string Url = "url";
        }

        
        /// <summary>
        /// The constructor is private, so instances come only from FromJson. The central parser
        /// table also reaches FromJson, but it discards the Id it already parsed.
        /// </summary>
        private Action(Id id, string title, string url)
            : base(id)
        {
            Title = title;
            Url = url;
        }


        #region IAction
        public string Title { get; }
        public string Url { get; }
        #endregion


        #region From
        public static IAction FromJson(JToken json)
        {
            if (json == null)
                return null;

            // Id.FromJson never returns null, so a token without a usable id array still produces
            // an action, with an Unknown type and a null item id.
            var id = RalvivelObject.Id.FromJson(json);
            var title = json.Value<string>(Fields.Title);
            var url = json.Value<string>(Fields.Url);

            return new Action(id, title, url);
        }
        #endregion
    }


    #region Action Extensions
    public static class ActionExtensions
    {
        /// <summary>
        /// Each predicate compares the item id exactly and case-sensitively. For a null action, ?.
        /// yields null, so the comparison and the result are false.
        /// </summary>
        public static bool IsFavouriteAction(this IAction action) =>
            action?.ItemId == "favorite.insert";

        public static bool IsUnfavouriteAction(this IAction action) =>
            action?.ItemId == "favorite.remove";

        public static bool CanAddToPlaylist(this IAction action) =>
            action?.ItemId == "playlist.insert";

        public static bool CanRemoveFromPlaylist(this IAction action) =>
            action?.ItemId == "playlist.remove";

        public static bool CanDeletePlaylist(this IAction action) =>
            action?.ItemId == "playlist.delete";
    }
    #endregion
}
