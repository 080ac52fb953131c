// Stand-in for WanzyeeStudio's Json.NET converters for Unity types: Vector2/Vector3/Quaternion as {"x","y"[,"z"[,"w"]]} and Color as {"r","g","b","a"}.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace WanzyeeStudio.Json
{
    // Writes the named float fields of T; reading starts from the existing value, so missing fields keep it.
    public abstract class FloatFieldsConverter<T> : JsonConverter<T> where T : struct
    {
        protected abstract string[] Names { get; }
        protected abstract float Get(T value, int index);
        protected abstract void Set(ref T value, int index, float field);

        public override void WriteJson(JsonWriter writer, T value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            for (int i = 0; i < Names.Length; i++)
            {
                writer.WritePropertyName(Names[i]);
                writer.WriteValue(Get(value, i));
            }
            writer.WriteEndObject();
        }

        public override T ReadJson(JsonReader reader, Type objectType, T existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return existingValue;
            var obj = JObject.Load(reader);
            for (int i = 0; i < Names.Length; i++)
            {
                var token = obj.GetValue(Names[i], StringComparison.OrdinalIgnoreCase);
                if (token != null && token.Type != JTokenType.Null)
                    Set(ref existingValue, i, token.Value<float>());
            }
            return existingValue;
        }
    }

    public class Vector2Converter : FloatFieldsConverter<Vector2>
    {
        private static readonly string[] names = { "x", "y" };
        protected override string[] Names => names;
        protected override float Get(Vector2 v, int i) => v[i];
        protected override void Set(ref Vector2 v, int i, float f) => v[i] = f;
    }

    public class Vector3Converter : FloatFieldsConverter<Vector3>
    {
        private static readonly string[] names = { "x", "y", "z" };
        protected override string[] Names => names;
        protected override float Get(Vector3 v, int i) => v[i];
        protected override void Set(ref Vector3 v, int i, float f) => v[i] = f;
    }

    public class QuaternionConverter : FloatFieldsConverter<Quaternion>
    {
        private static readonly string[] names = { "x", "y", "z", "w" };
        protected override string[] Names => names;
        protected override float Get(Quaternion q, int i) => q[i];
        protected override void Set(ref Quaternion q, int i, float f) => q[i] = f;
    }

    public class ColorConverter : FloatFieldsConverter<Color>
    {
        private static readonly string[] names = { "r", "g", "b", "a" };
        protected override string[] Names => names;
        protected override float Get(Color c, int i) => c[i];
        protected override void Set(ref Color c, int i, float f) => c[i] = f;
    }
}
