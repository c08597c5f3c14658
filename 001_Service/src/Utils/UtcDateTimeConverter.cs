using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace QuataVik.Enterpise.Service.Utils
{
    /// <summary>
    /// Reads a date as UTC and writes it as UTC (ISO 8601 with Z).
    /// </summary>
    public class UtcDateTimeConverter : JsonConverter<DateTime>
    {
        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return reader.GetDateTime().ToUniversalTime();
        }

        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToUniversalTime());
        }
    }
}
