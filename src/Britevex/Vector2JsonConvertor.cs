/*
 * Serializes Vector2 as a JSON object with float x and y members and reads that shape back.
 * CanConvert matches the exact Vector2 type only.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;

namespace Britevex
{
    public class Vector2JsonConvertor : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var vec = (Vector2)value;

            writer.WriteStartObject();
            writer.WritePropertyName("x");
            writer.WriteValue(vec.x);
            writer.WritePropertyName("y");
            writer.WriteValue(vec.y);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Property names are never compared, so x must come before y and no other members may
        /// appear. Two Read calls step to each value, Deserialize consumes it, and the final Read
        /// ends on the object's closing token.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            reader.Read(); // StartObject
            reader.Read(); // PropertyName
            float x = serializer.Deserialize<float>(reader);
            reader.Read();  // PropertyName
            reader.Read();
            float y = serializer.Deserialize<float>(reader);
            reader.Read(); // Read End Object.

            return new Vector2(x, y);
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Vector2);
        }
    }
}
