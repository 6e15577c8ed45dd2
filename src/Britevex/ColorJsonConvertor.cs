/*
 * Serializes Color as a JSON object with float r, g, b and a members and reads the same shape
 * back, in the way of Vector4JsonConvertor.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;

namespace Britevex
{
    public class ColorJsonConvertor : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var color = (Color)value;

            writer.WriteStartObject();
            writer.WritePropertyName("r");
            writer.WriteValue(color.r);
            writer.WritePropertyName("g");
            writer.WriteValue(color.g);
            writer.WritePropertyName("b");
            writer.WriteValue(color.b);
            writer.WritePropertyName("a");
            writer.WriteValue(color.a);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Reads by position like Vector4JsonConvertor: r, g, b and a in that order, no other members.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            reader.Read(); // PropertyName
            reader.Read();
            float r = serializer.Deserialize<float>(reader);
            reader.Read(); // PropertyName
            reader.Read();
            float g = serializer.Deserialize<float>(reader);
            reader.Read(); // PropertyName
            reader.Read();
            float b = serializer.Deserialize<float>(reader);
            reader.Read(); // PropertyName
            reader.Read();
            float a = serializer.Deserialize<float>(reader);
            reader.Read(); // EndObject

            return new Color(r, g, b, a);
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Color);
        }
    }
}
