/*
 * Pairs one FieldDefinition with a value and a code; every constructor starts the code as an empty
 * string.
 */
using System;

namespace QuataVik.Enterpise.Service.Core.Base
{
    public class Field
    {
        public FieldDefinition FieldDef { get; set; }
        public string? code { get; set; }
        public object? value { get; set; }

        public Field(FieldDefinition fieldDef)
        {
            FieldDef = fieldDef;
            // The initial value is the type's default from GetDefaultValueForField, for example 0
            // for an "N(" type.
            value = fieldDef.GetDefaultValueForField();
            code = String.Empty;
        }

        public Field(FieldDefinition fieldDef, object? val)
        {
            FieldDef = fieldDef;
            value = val;
            code = String.Empty;
        }

        public Field(string Name, string Caption, string ECaption, string Type, object value)
        {
            // Builds its own FieldDefinition, so this field shares no definition with any
            // DocDefinition.
            FieldDef = new FieldDefinition(Name, Caption, ECaption, Type);
            this.value = value;
            code = String.Empty;
        }
    }
}
