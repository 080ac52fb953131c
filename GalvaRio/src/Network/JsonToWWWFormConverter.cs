/*
 * Lets Json.NET read a JSON object straight into a WWWForm, with one form field per top-level
 * property. Array elements each become a separate "name[]" field. The converter supports reading
 * only, so serializing a WWWForm through it produces nothing.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace GalvaRio.Network
{
    /// <summary>
    /// Reads a JSON object into a WWWForm. Array values are added as "name[]" fields.
    /// </summary>
    public class JsonToWWWFormConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            if (objectType == typeof(WWWForm))
                return true;

            return false;
        }

        /// <summary>
        /// Returning false keeps Json.NET from calling the empty WriteJson.
        /// </summary>
        public override bool CanWrite
        {
            get { return false; }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            WWWForm form = new WWWForm();

            foreach (JToken token in JToken.ReadFrom(reader))
            {
                // Iterating a JObject yields its properties, so the top-level JSON must be an
                // object for this cast to hold.
                JProperty property = (JProperty)token;
                if (property.Value.Type == JTokenType.Array)
                {
                    foreach (JToken item in (JArray)property.Value)
                        form.AddField(property.Name + "[]", item.ToString(Formatting.None).Trim('"'));

                    continue;
                }

                // A string value is added without its quotes, so {"id":5,"name":"x"} gives id=5
                // and name=x.
                form.AddField(property.Name, property.Value.ToString());
            }

            return form;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
        }
    }
}
