/*
 * Parses one form input: its parameter id, input type, labels, prefilled value, required flag and
 * a name-to-string options map. The type string maps to EFormFieldType case-insensitively. A field
 * whose options cannot be read is rejected with null, and that in turn makes the enclosing form
 * null.
 */
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

namespace Ralvivel.Objects
{
    internal class FormField : IFormField
    {
        private static class Fields
        {
            public const string Type = "type";
            public const string Title = "title";
            public const string Description = "description";
            public const string PrefillValue = "value";
            public const string Required = "required";
            public const string Options = "options";
        }

        
        private FormField(
            string parameterId,
            EFormFieldType type,
            string title,
            string description,
            string prefillValue,
            bool isRequired,
            IReadOnlyDictionary<string, string> options)
        {
            ParameterId = parameterId;
            Type = type;
            Title = title;
            Description = description;
            PrefillValue = prefillValue;
            Required = isRequired;
            Options = options;
        }


        #region IFormField
        public string ParameterId { get; }
        public EFormFieldType Type { get; }
        public string Title { get; }
        public string Description { get; }
        public string PrefillValue { get; }
        public bool Required { get; }
        public IReadOnlyDictionary<string, string> Options { get; }
        #endregion


        #region From
        private static readonly IReadOnlyDictionary<string, EFormFieldType> kFormFieldTypeLookup =
            new Dictionary<string, EFormFieldType>
            {
                { "text", EFormFieldType.Text },
                { "password", EFormFieldType.Password },
                { "hidden", EFormFieldType.Hidden },
                { "select", EFormFieldType.Select }
            };

        public static IFormField FromJson(JToken json)
        {
            if (json == null)
                return null;

            // ParameterId is the id's item id, the third element of the id array, and it is null
            // when the array has fewer than three elements. For example ["svc","field","username"]
            // gives "username".
            var id = RalvivelObject.Id.FromJson(json);

            if (id == null)
                return null;

            var value = json.Value<string>(Fields.Type);
            var title = json.Value<string>(Fields.Title);
            var description = json.Value<string>(Fields.Description);
            var prefillValue = json.Value<string>(Fields.PrefillValue);
            // A missing required key reads as false.
            var required = json.Value<bool>(Fields.Required);
            
            var fieldType = GetFieldType(value);
            // A missing or non-object options key gives an empty map. An option with an empty name
            // or a null value makes the map null, which rejects the field.
            var options = json.ParseDictionaryOf(Fields.Options, j => j.Value<string>());

            if (options == null)
                return null;

            return new FormField(id.ItemId, fieldType, title, description, prefillValue, required, options);
        }

        /// <summary>
        /// Lowercases the input before the lookup. Empty, null and unlisted strings all give
        /// Unknown.
        /// </summary>
        private static EFormFieldType GetFieldType(string value)
        {
            if (string.IsNullOrEmpty(value))
                return EFormFieldType.Unknown;

            var key = value.ToLower();

            EFormFieldType type;
            return kFormFieldTypeLookup.TryGetValue(key, out type)
                        ? type
                        : EFormFieldType.Unknown;
        }
        #endregion
    }
}
