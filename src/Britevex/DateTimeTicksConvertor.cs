/*
 * Stores DateTime and nullable DateTime in JSON as an integer tick count and reads such integers
 * back as UTC DateTime values. WriteJson and ReadJson pick a branch by type and hand the
 * conversion to the static Write and Read helpers.
 */
using Newtonsoft.Json;
using System;

namespace Britevex
{
	public class DateTimeTicksConvertor : JsonConverter
	{
		public DateTimeTicksConvertor()
			: base()
		{ }

		public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
		{
			if (value.GetType() == typeof(DateTime))
			{
				Write(writer, value, serializer);
			}
			else if (value.GetType() == typeof(DateTime?))
			{
				if (((DateTime?)value).HasValue)
				{
					Write(writer, value, serializer);
				}
			}
		}

		public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
		{
			Object ret = null;

			if (objectType == typeof(DateTime))
			{
				ret = Read(reader, objectType, existingValue, serializer);
			}
			else if (objectType == typeof(DateTime?))
			{
				// A JSON null becomes a null DateTime?, and any other token is read as ticks.
				ret = reader.TokenType == JsonToken.Null ? null : (DateTime?)((DateTime?)Read(reader, objectType, existingValue, serializer)).Value;
			}

			return ret;
		}

		public override bool CanConvert(Type objectType)
		{
			return (objectType == typeof(DateTime) || objectType == typeof(DateTime?));
		}

		public static void Write(JsonWriter writer, Object value, JsonSerializer serializer)
		{
			DateTime dateTime = (DateTime)value;
			// Only Ticks is written, so the Kind of the value is not kept in the JSON.
			writer.WriteValue(dateTime.Ticks);
		}

		public static Object Read(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
		{
			long ticks = serializer.Deserialize<long>(reader);

			// Every result is marked UTC, whatever Kind was written, so a local time that is
			// written and read back keeps its clock value but comes back labelled UTC.
			return new DateTime(ticks, DateTimeKind.Utc);
		}
	}
}
