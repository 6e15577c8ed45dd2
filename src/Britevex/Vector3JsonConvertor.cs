/*
 * Serializes Vector3 as a JSON object with float x, y and z members and reads the same shape back.
 * CanConvert matches the exact Vector3 type only.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;

namespace Britevex
{
    public class Vector3JsonConvertor : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var vec = (Vector3)value;

            writer.WriteStartObject();
            writer.WritePropertyName("x");
            writer.WriteValue(vec.x);
            writer.WritePropertyName("y");
            writer.WriteValue(vec.y);
            writer.WritePropertyName("z");
            writer.WriteValue(vec.z);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Reads by position and ignores property names, so the input must list x, y and z in that
        /// order with nothing else, as WriteJson emits them. Each value is reached by two Read
        /// calls and consumed by Deserialize; the last Read stops on the closing token.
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
            reader.Read(); // Read End Object.

            return new Vector3(x, y, z);
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Vector3);
        }
    }
}
