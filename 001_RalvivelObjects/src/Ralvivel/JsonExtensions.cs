/*
 * Turns a keyed JSON array or object into a list or dictionary using a per-element deserialiser.
 * Results are all-or-nothing: one element that deserialises to null discards the whole result.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using Ralvivel.Objects;

namespace Ralvivel
{
    internal static class JsonExtensions
    {
        /// <summary>
        /// Each element is dispatched by its own id type through LoadFromJson, so one entry of
        /// unrecognised type makes the whole list null.
        /// </summary>
        public static IReadOnlyList<IRalvivelObject> ParseArrayOfRalvivelObjects(this JToken json,
            string key) =>
                json.ParseArrayOf(key, RalvivelObject.LoadFromJson);

        
        public static IReadOnlyList<TResult> ParseArrayOf<TResult>(
            this JToken json,
            string key,
            Func<JToken, TResult> jsonDeserialiser)
        {
            if (json == null ||
                json is JArray) // We shouldn't be starting here, but just in case..
                return null;
            
            // A missing key or a non-array value counts as zero elements and gives an empty list,
            // not null. For example, an array of three whose second element deserialises to null
            // returns null.
            var arrayToken = json[key] as JArray;
            var arraySize = arrayToken?.Count ?? 0;
            var result = new List<TResult>(arraySize);

            for (int i = 0; i < arraySize; ++i)
            {
                var itemResult = jsonDeserialiser(arrayToken[i]);

                if (itemResult == null)
                    return null;

                result.Add(itemResult);
            }

            return result;
        }


        public static IReadOnlyDictionary<string, TValue>
        ParseDictionaryOf<TValue>(this JToken json, string key, Func<JToken, TValue> jsonDeserialiser)
        {
            if (json == null)
                return null;

            // A missing key or non-object value gives an empty dictionary. Any property with an
            // empty name or a null value makes the result null.
            var objToken = json[key] as JObject;
            var count = objToken?.Count ?? 0;
            var result = new Dictionary<string, TValue>();

            if (count > 0)
            {
                foreach (var objProperty in objToken.Properties())
                {
                    var name = objProperty.Name;
                    var value = jsonDeserialiser(objProperty.Value);


                    if (string.IsNullOrEmpty(name) || value == null)
                        return null;
                    
                    result.Add(name, value);
                }
            }

            return result;
        }
    }
}
