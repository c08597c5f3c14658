/*
 * Holds a grid's name, captions and column definitions, keyed by upper-cased column name so that
 * lookups ignore case.
 */
using System;
using System.Collections.Generic;

namespace QuataVik.Enterpise.Service.Core.Base
{
    public class GridDefinition
    {
        public string Name { get; private set; }
        public string Caption { get; private set; }
        public string ECaption { get; private set; }
        public Dictionary<string, FieldDefinition> Columns { get; private set; }

        public GridDefinition(string name, string caption, string eCaption)
        {
            Name = name;
            Caption = caption;
            ECaption = eCaption;
            Columns = new Dictionary<string, FieldDefinition>();
        }

        public FieldDefinition GetColDefinition(string colName)
        {
            // An unknown column name returns null.
            Columns.TryGetValue(colName.ToUpper(), out FieldDefinition f);
            return f;
        }

        public void AddColumn(FieldDefinition col)
        {
            // Dictionary.Add throws ArgumentException if a column with the same upper-cased name
            // is already present.
            Columns.Add(col.Name.ToUpper(), col);
        }
    }
}
