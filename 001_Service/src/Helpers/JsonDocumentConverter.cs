/*
 * Serializes a Doc, or any type derived from it, to JSON for System.Text.Json, and refuses to read
 * one. Write emits the header properties, then the fields as an array sorted by their definition
 * order, then each grid with its rows, each row being a field array written by the same
 * WriteFields. Field values go back through the serializer with the caller's options, so
 * converters registered there apply to them too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using QuataVik.Enterpise.Service.Core.Base;

namespace QuataVik.Enterpise.Service.Helpers
{
    /// <summary>
    /// Пишет документ (Core.Base.Doc) в JSON: реквизиты по порядку, затем таблицы.
    /// </summary>
    public class JsonDocumentConverter : JsonConverter<Doc>
    {
        public override bool CanConvert(Type typeToConvert)
        {
            return typeof(Doc).IsAssignableFrom(typeToConvert);
        }

        public override Doc Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Any attempt to deserialize a Doc with options holding this converter throws.
            throw new NotSupportedException("Documents are only written.");
        }

        public override void Write(Utf8JsonWriter writer, Doc doc, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WriteNumber("isn", doc.ISN);
            writer.WriteNumber("state", doc.State);
            writer.WriteString("creationDate", doc.CreationDate);
            writer.WriteNumber("creatorSUID", doc.CreatorSUID);
            // DocDef may be null; these three properties are then written as JSON null.
            writer.WriteString("docType", doc.DocDef?.DocType);
            writer.WriteString("caption", doc.DocDef?.Caption);
            writer.WriteString("eCaption", doc.DocDef?.ECaption);
            writer.WritePropertyName("fields");
            WriteFields(writer, doc.Fields, options);
            writer.WriteStartArray("grids");
            foreach (var grid in doc.Grids.Values)
            {
                writer.WriteStartObject();
                writer.WriteString("name", grid.GridDef.Name);
                writer.WriteString("caption", grid.GridDef.Caption);
                writer.WriteString("eCaption", grid.GridDef.ECaption);
                writer.WriteStartArray("rows");
                // Each row becomes a nested array, so rows look like [[field, ...], [field, ...]].
                foreach (var row in grid.Rows)
                {
                    WriteFields(writer, row, options);
                }
                writer.WriteEndArray();
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
            writer.WriteEndObject();
        }

        private static void WriteFields(Utf8JsonWriter writer, Dictionary<string, Field> fields, JsonSerializerOptions options)
        {
            writer.WriteStartArray();
            // OrderBy is stable, so fields with equal Order keep the dictionary's enumeration
            // order.
            foreach (var field in fields.Values.OrderBy(f => f.FieldDef.Order))
            {
                writer.WriteStartObject();
                writer.WriteString("name", field.FieldDef.Name);
                writer.WriteString("caption", field.FieldDef.Caption);
                writer.WriteString("eCaption", field.FieldDef.ECaption);
                writer.WriteString("type", field.FieldDef.Type);
                // Code and value come from the field's own members, not from FieldDef.
                writer.WriteString("code", field.code);
                writer.WritePropertyName("value");
                JsonSerializer.Serialize(writer, field.value, options);
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
        }
    }
}
