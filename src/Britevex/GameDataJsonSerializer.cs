/*
 * Wraps Json.NET so game data is written and read with one shared configuration. Null and default
 * values are left out, enums travel as their names, and Unity vector and colour types go through
 * the listed converters. Every overload without a settings argument gets those rules from
 * DefaultSettings, so writing, reading and populating all behave the same way. The overloads that
 * take settings skip the defaults completely.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace Britevex
{
    public class GameDataJsonSerializer
    {
        /// <summary>
        /// default setting
        /// </summary>
        public static JsonSerializerSettings DefaultSettings
        {
            get
            {
                // A new settings object is built on every get, so a caller can change the returned
                // instance without affecting later calls. Because of DefaultValueHandling.Ignore,
                // a member that holds its type's default is not written. For example, an int or
                // decimal set to 0 is missing from the output, and readers must treat an absent
                // member as that default.
                return new JsonSerializerSettings()
                               {
                                   NullValueHandling = NullValueHandling.Ignore,
                                   DefaultValueHandling = DefaultValueHandling.Ignore,
                                   Converters = new List<JsonConverter>()
                                                    {
                                                        new StringEnumConverter(),
                                                        new Vector2iJsonConvertor(),
                                                        new Vector2JsonConvertor(),
                                                        new Vector3JsonConvertor(),
                                                        new Vector4JsonConvertor(),
                                                        new ColorJsonConvertor(),
                                                    },
                               };
            }
        }

        /// <summary>
        /// serialize with default setting
        /// </summary>
        public static string Serialize(object value)
        {
            // Default output is tab-indented; pass Formatting.None to get a single line.
            return Serialize(value, Formatting.Indented, DefaultSettings);
        }

        /// <summary>
        /// serialize with default setting
        /// </summary>
        public static string Serialize(object value, Formatting formatting)
        {
            return Serialize(value, formatting, DefaultSettings);
        }


        /// <summary>
        /// serialize
        /// </summary>
        public static string Serialize(object value, Formatting formatting, JsonSerializerSettings settings)
        {
            var ser = JsonSerializer.Create(settings);
            var sb = new StringBuilder(1024);
            // Writing through an invariant-culture StringWriter keeps the output independent of
            // the device locale.
            var sw = new StringWriter(sb, System.Globalization.CultureInfo.InvariantCulture);

            using (var jw = new JsonTextWriter(sw))
            {
                jw.Formatting = formatting;
                // An indentation of 1 with a tab character gives one tab per nesting level; these
                // settings only matter when formatting is Indented.
                jw.IndentChar = '\t';
                jw.Indentation = 1;
                ser.Serialize(jw, value);
            }

            // Disposing the JsonTextWriter also closes the StringWriter, but ToString still
            // returns the builder's text after that.
            return sw.ToString();
        }


        /// <summary>
        /// deserialize with default setting
        /// </summary>
        public static T Deserialize<T>(string value)
        {
            // Reads use the same converters as writes, so enums come back from their names and
            // vectors from the shape the converters wrote.
            return JsonConvert.DeserializeObject<T>(value, DefaultSettings);
        }


        /// <summary>
        /// deserialize
        /// </summary>
        public static T Deserialize<T>(string value, JsonSerializerSettings settings)
        {
            return JsonConvert.DeserializeObject<T>(value, settings);
        }


        /// <summary>
        /// deserialize with default setting
        /// </summary>
        public static T Deserialize<T>(JsonReader jsonReader)
        {
            var ser = JsonSerializer.Create(DefaultSettings);
            return ser.Deserialize<T>(jsonReader);
        }


        /// <summary>
        /// deserialize
        /// </summary>
        public static T Deserialize<T>(JsonReader jsonReader, JsonSerializerSettings settings)
        {
            var ser = JsonSerializer.Create(settings);
            return ser.Deserialize<T>(jsonReader);
        }


        /// <summary>
        /// deserialize with default setting
        /// </summary>
        public static object Deserialize(string value, Type type)
        {
            return JsonConvert.DeserializeObject(value, type, DefaultSettings);
        }


        /// <summary>
        /// deserialize
        /// </summary>
        public static object Deserialize(string value, Type type, JsonSerializerSettings settings)
        {
            return JsonConvert.DeserializeObject(value, type, settings);
        }


        /// <summary>
        /// poluate
        /// </summary>
        public static void Populate(string value, object target)
        {
            // Members present in the JSON overwrite those on target, and members that are absent
            // are left untouched. Under Json.NET's default creation handling, existing collections
            // are reused and added to rather than replaced.
            JsonConvert.PopulateObject(value, target, DefaultSettings);
        }

        /// <summary>
        /// poluate
        /// </summary>
        public static void Populate(string value, object target, JsonSerializerSettings settings)
        {
            JsonConvert.PopulateObject(value, target, settings);
        }
    }
}
