/*
 * Serializes Vector4 as a JSON object with float x, y, z and w members and reads the same shape
 * back. CanConvert matches the exact Vector4 type only, so other vector types need their own
 * converters.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;

namespace Britevex
{
    public class Vector4JsonConvertor : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var vec = (Vector4)value;

            writer.WriteStartObject();
            writer.WritePropertyName("x");
            writer.WriteValue(vec.x);
            writer.WritePropertyName("y");
            writer.WriteValue(vec.y);
            writer.WritePropertyName("z");
            writer.WriteValue(vec.z);
            writer.WritePropertyName("w");
            writer.WriteValue(vec.w);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Reads by position and ignores property names, so the input must list x, y, z and w in
        /// that order with no other members, as WriteJson emits them. Each component is reached by
        /// two Read calls and consumed by Deserialize; the last Read stops on the object's closing
        /// token.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            reader.Read(); // StartObject
            reader.Read(); // PropertyName
            float x = serializer.Deserialize<float>(reader);
            reader.Read();  // PropertyName
            reader.Read();
            float y = serializer.Deserialize<float>(reader);
            reader.Read();  // PropertyName
            reader.Read();
            float z = serializer.Deserialize<float>(reader);
            reader.Read();  // PropertyName
            reader.Read();
            float w = serializer.Deserialize<float>(reader);
            reader.Read(); // Read End Object.

            return new Vector4(x, y, z, w);
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Vector4);
        }
    }
}
