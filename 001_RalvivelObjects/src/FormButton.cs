/*
 * Parses a form button's title, url and kind, turning the kind into an EFormButtonType through a
 * small case-insensitive lookup. When the JSON has no type, the kind is taken from the last
 * element of the button's id array instead.
 */
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json.Linq;

namespace Ralvivel.Objects
{
    internal class FormButton : IFormButton
    {
        private static class Fields
        {
            public const string Title = "title";
            public const string Type = "type";
            public const string Url = "url";
        }


        private FormButton(string title, EFormButtonType type, string url)
        {
            Title = title;
            Type = type;
            Url = url;
        }


        #region IFormButton
        public string Title { get; }
        public EFormButtonType Type { get; }
        public string Url { get; }
        #endregion


        #region From
        /// <summary>
        /// Keys are lowercase, and GetButtonType lowercases its input first, so "Submit" and
        /// "SUBMIT" both map to Submit.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, EFormButtonType> kButtonTypeLookup =
            new Dictionary<string, EFormButtonType>
            {
                { "submit", EFormButtonType.Submit },
                { "cancel", EFormButtonType.Cancel },
                { "forward", EFormButtonType.Forward }
            };

        public static IFormButton FromJson(JToken json)
        {
            if (json == null)
                return null;

            // This appears to be optional and indicates the button functor.
            var value = json.Value<string>(Fields.Type);

            // Otherwise, fall back to the id's last element.
            if (string.IsNullOrEmpty(value))
                value = json.ParseArrayOf(RalvivelObject.kIdField, j => j.Value<string>())?.LastOrDefault()
                            ?? string.Empty;

            // Example: with no type key and an id array ending in "Cancel", value is "Cancel" and
            // the button is Cancel. With neither a type nor an id, value is empty and the type is
            // Unknown.
            var buttonType = GetButtonType(value);
            var title = json.Value<string>(Fields.Title);
            var url = json.Value<string>(Fields.Url);

            return new FormButton(title, buttonType, url);
        }

        /// <summary>
        /// Empty and unlisted strings both give Unknown, so the button is still created rather than
        /// rejected.
        /// </summary>
        private static EFormButtonType GetButtonType(string value)
        {
            if (string.IsNullOrEmpty(value))
                return EFormButtonType.Unknown;

            var key = value.ToLower();

            EFormButtonType type;
            return kButtonTypeLookup.TryGetValue(key, out type)
                        ? type
                        : EFormButtonType.Unknown;
        }
        #endregion
    }
}
