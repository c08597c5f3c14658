/*
 * Holds the parsed definition of one document type: its type name, two captions, and field and
 * grid definitions keyed by upper-cased name. The lookups upper-case the requested name, so they
 * ignore case.
 */
using System;
using System.Collections.Generic;

namespace QuataVik.Enterpise.Service.Core.Base
{
    public class DocDefinition
    {
        public string DocType { get; private set; }
        public string Caption { get; private set; }
        public string ECaption { get; private set; }
        public Dictionary<string, FieldDefinition> FieldDefs { get; set; }
        public Dictionary<string, GridDefinition> GridDefs { get; set; }

        public DocDefinition(string docType, string caption, string ecaption)
        {
            DocType = docType;
            Caption = caption;
            ECaption = ecaption;
            FieldDefs = new Dictionary<string, FieldDefinition>();
            GridDefs = new Dictionary<string, GridDefinition>();
        }

        public FieldDefinition GetFieldDefinition(string rekvName)
        {
            // A missing name yields null rather than an exception.
            FieldDefs.TryGetValue(rekvName.ToUpper(), out FieldDefinition rekvDef);
            return rekvDef;
        }

        public GridDefinition GetGridDefinition(string gridName)
        {
            GridDefs.TryGetValue(gridName.ToUpper(), out GridDefinition gridDef);
            return gridDef;
        }

        /// <summary>
        /// Resolves the grid first. If gridName is unknown, the grid is null and the call on it
        /// throws NullReferenceException.
        /// </summary>
        public FieldDefinition GetColumnDefinition(string gridName, string colName)
        {
            GridDefinition gridDef = GetGridDefinition(gridName);
            return gridDef.GetColDefinition(colName);
        }
    }
}
