/*
 * Serializes Vector2i as a JSON object with x and y members and reads the same shape back.
 * Json.NET uses it only for the exact Vector2i type.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;

namespace Britevex
{
    public class Vector2iJsonConvertor : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var vec = (Vector2i)value;

            writer.WriteStartObject();
            writer.WritePropertyName("x");
            writer.WriteValue(vec.x);
            writer.WritePropertyName("y");
            writer.WriteValue(vec.y);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Reads by position and never checks property names, so the input must hold x then y with
        /// no other members. Each value is reached by two Read calls and consumed by Deserialize;
        /// the last Read leaves the reader on the closing token.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            reader.Read(); // StartObject
            reader.Read(); // PropertyName
            int x = serializer.Deserialize<int>(reader);
            reader.Read();  // PropertyName
            reader.Read();
            int y = serializer.Deserialize<int>(reader);
            reader.Read(); // Read End Object.

            return new Vector2i(x, y);
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Vector2i);
        }
    }
}
