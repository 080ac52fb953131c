using System;
using Newtonsoft.Json;

namespace PanoramaVideoDemo.Model.ApiV5
{
    /// <summary>
    /// Reads a JSON object as T; the server sends an empty array (or null) for "no object", which
    /// becomes null. Writing is left to the default serializer.
    /// </summary>
    public class JsonObjectIgnoreArrayConverter<T> : JsonConverter where T : class
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return typeof(T).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.StartObject)
            {
                return serializer.Deserialize<T>(reader);
            }

            reader.Skip();
            return null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
