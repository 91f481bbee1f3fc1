/*
 * Parses a form: its title, the url it posts to, its input fields and its buttons, with each
 * element parsed by FormField or FormButton. The form is built only if both lists come back
 * non-null.
 */
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

namespace Ralvivel.Objects
{
    internal class Form : RalvivelObject, IForm
    {
        public const string kTypeString = "form";

        private static class Fields
        {
            public const string Title = "title";
            public const string PostUrl = "url";
            public const string FormFields = "fields";
            public const string FormButtons = "buttons";
        }

        internal Form(
            Id id,
            string title,
            string postUrl,
            IEnumerable<IFormField> fields,
            IEnumerable<IFormButton> buttons)
            :base(id)
        {
            Title = title;
            PostUrl = postUrl;
            FormFields = fields;
            FormButtons = buttons;
        }


        #region IForm
        public string Title { get; }
        public string PostUrl { get; }
        public IEnumerable<IFormField> FormFields { get; }
        public IEnumerable<IFormButton> FormButtons { get; }
        #endregion


        #region From
        public static IForm FromJson(Id id, JToken json)
        {
            if (json == null)
                return null;

            var title = json.Value<string>(Fields.Title);
            var url = json.Value<string>(Fields.PostUrl);
            // ParseArrayOf returns null if any element yields null, so a single field whose
            // options cannot be read discards the whole form. Missing fields or buttons keys yield
            // empty lists, and the form still builds.
            var fields = json.ParseArrayOf<IFormField>(Fields.FormFields, FormField.FromJson);
            var buttons = json.ParseArrayOf<IFormButton>(Fields.FormButtons, FormButton.FromJson);

            if (fields == null || buttons == null)
                return null;

            return new Form(id, title, url, fields, buttons);
        }
        #endregion
    }
}
