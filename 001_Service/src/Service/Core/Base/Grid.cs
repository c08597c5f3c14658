/*
 * Holds grid rows as dictionaries from column name to Field, built against a GridDefinition.
 * AddCol fills the last row, so callers add a row and then its columns in turn.
 */
using System.Collections.Generic;

namespace QuataVik.Enterpise.Service.Core.Base
{
    public class Grid
    {
        public GridDefinition GridDef { get; set; }
        public List<Dictionary<string, Field>> Rows { get; private set; }

        public Grid(string Name, string Caption, string ECaption)
        {
            GridDef = new GridDefinition(Name, Caption, ECaption);
            Rows = new List<Dictionary<string, Field>>();
        }

        public Grid(GridDefinition gridDefinition)
        {
            GridDef = gridDefinition;
            Rows = new List<Dictionary<string, Field>>();
        }

        public void AddRow(Dictionary<string, Field> field)
        {
            Rows.Add(field);
        }

        public void AddRow()
        {
            Rows.Add(new Dictionary<string, Field>());
        }

        /// <summary>
        /// colName must exist in GridDef, or fDef is null and setting Order throws. Order is
        /// written onto the shared definition, so it applies to that column in every row. Adding
        /// the same colName twice to one row throws.
        /// </summary>
        public void AddCol(string colName, object? value, int order)
        {
            FieldDefinition fDef = GridDef.GetColDefinition(colName);
            fDef.Order = order;
            Field field = new Field(fDef, value);
            if (Rows.Count == 0)
                AddRow();
            Rows[Rows.Count - 1].Add(colName, field);
        }

        public void RemoveCol(string colName)
        {
            foreach (var row in Rows)
            {
                if (row.ContainsKey(colName))
                    row.Remove(colName);
            }
        }
    }
}
