/*
 * Builds DocDefinition objects from the text descriptions stored in SYSDEF and caches them. On a
 * miss, GetDocDef reads the description over the caller's connection, parses it, and keeps the
 * result for later calls. Parsing walks the text with GetBlock, which returns the content between
 * two markers and the end position from which the next search resumes. AddFieldDefinition extends
 * an already cached definition.
 */
using QuataVik.Enterpise.Service.Utils;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace QuataVik.Enterpise.Service.Core.Base
{
    public static class DocDefinitionsCache
    {
        /// <summary>
        /// Keyed by docType exactly as callers pass it, while the field and grid keys inside each
        /// definition are upper-cased.
        /// </summary>
        private static readonly Dictionary<string, DocDefinition> docDefs;

        static DocDefinitionsCache()
        {
            docDefs = new Dictionary<string, DocDefinition>();
        }

        public static DocDefinition GetDocDef(string docType, SqlConnection connection)
        {
            if (!docDefs.TryGetValue(docType, out DocDefinition docDef))
            {
                docDef = LoadDocDefFromDB(docType, connection);
                docDefs.Add(docType, docDef);
            }
            return docDef;
        }

        private static DocDefinition LoadDocDefFromDB(string docType, SqlConnection connection)
        {
            string docDefStr;
            // The connection is neither opened nor closed here, so the caller must pass one that
            // is already open.
            using (SqlCommand comm = connection.CreateCommand())
            {
                // Takes the part of fDESCR before the 'SCRIPT{' marker and appends '};', so the
                // script section is never parsed.
                comm.CommandText = @"
                    select substring(fDESCR, 0, Charindex('SCRIPT{', fDESCR)) + '};' as fDESCR
                    from SYSDEF 
	                where fSYSTYPE = '0'
	                  and fNAME = @DocType";
                comm.Parameters.AddWithValue("@DocType", docType);
                docDefStr = ((string)comm.ExecuteScalar()).ToArmenianUnicode();
            }
            return ProcessDocDef(docDefStr);
        }

        private static DocDefinition ProcessDocDef(string docDefStr)
        {
            // The header is the text between DOCUMENT{ and PAGE{. Its NAME, CAPTION and ECAPTION
            // values, with quotes removed, become the definition's type and captions.
            string docDef = GetBlock(docDefStr, "DOCUMENT{", "PAGE{").text;
            string name = GetBlock(docDef, "NAME=", ";", true).text;
            string cation = GetBlock(docDef, "CAPTION=", ";", true).text;
            string ecation = GetBlock(docDef, "ECAPTION=", ";", true).text;

            DocDefinition result = new DocDefinition(name, cation, ecation);

            string rekvizit;
            int index = 0;
            string docDefStrTemp = docDefStr;
            while (true)
            {
                // index is the end position found in the previous slice, so each pass cuts the
                // text there and searches on. For example, in "REKVIZIT{NAME=A;};..." the block
                // starts at 9 and "};" is found at 16. The content is then "NAME=A;", and the next
                // slice begins at that "};".
                docDefStrTemp = docDefStrTemp.Substring(index);
                (rekvizit, index) = GetBlock(docDefStrTemp, "REKVIZIT{", "};");
                if (index == -1)
                {
                    break;
                }
                string fname = GetBlock(rekvizit, "NAME=", ";", true).text;
                string fcaption = GetBlock(rekvizit, "CAPTION=", ";", true).text;
                string fecaption = GetBlock(rekvizit, "ECAPTION=", ";", true).text;
                string ftype = GetBlock(rekvizit, "TYPE=", ";", true).text;

                // Keys are upper-cased names; a repeated field name makes Dictionary.Add throw.
                result.FieldDefs.Add(fname.ToUpper(), new FieldDefinition(fname, fcaption, fecaption, ftype));
            }

            #region grids
            index = 0;
            docDefStrTemp = docDefStr;
            string grid;
            while (true)
            {
                docDefStrTemp = docDefStrTemp.Substring(index);
                (grid, index) = GetBlock(docDefStrTemp, "GRID{", "};};");
                // GetBlock drops the "};};" end marker, so one "};" is put back here to close the
                // last COLUMN block for the column loop below.
                grid += "};";
                if (index == -1)
                {
                    break;
                }
                string gname = GetBlock(grid, "NAME=", ";", true).text;
                string gcaption = GetBlock(grid, "CAPTION=", ";", true).text;
                string gecaption = GetBlock(grid, "ECAPTION=", ";", true).text;

                GridDefinition gridDef = new GridDefinition(gname, gcaption, gecaption);

                string column;
                int colIndex = 0;
                string gridTemp = grid;
                while (true)
                {
                    gridTemp = gridTemp.Substring(colIndex);
                    (column, colIndex) = GetBlock(gridTemp, "COLUMN{", "};");
                    if (colIndex == -1)
                    {
                        break;
                    }
                    string fname = GetBlock(column, "NAME=", ";", true).text;
                    string fcaption = GetBlock(column, "CAPTION=", ";", true).text;
                    string fecaption = GetBlock(column, "ECAPTION=", ";", true).text;
                    string ftype = GetBlock(column, "TYPE=", ";", true).text;

                    gridDef.AddColumn(new FieldDefinition(fname, fcaption, fecaption, ftype));
                }
                result.GridDefs.Add(gname.ToUpper(), gridDef);
            }
            #endregion

            return result;
        }

        /// <summary>
        /// Returns block content
        /// </summary>
        /// <param name="text">text</param>
        /// <param name="blockStart">block starting, for example: "{"</param>
        /// <param name="blockEnd">block ending, for example: "}"</param>
        /// <returns></returns>
        public static (string text, int index) GetBlock(string text, string blockStart, string blockEnd, bool deleteQuotes = false)
        {
            // A match at position p gives p plus the marker length; no match gives -1 plus that
            // length, which the check below detects. blockStart is matched ignoring case. For
            // example, "NAME=" at 0 in "NAME=A;" gives 5.
            int startIndex = text.IndexOf(blockStart, StringComparison.InvariantCultureIgnoreCase) + blockStart.Length;
            if (startIndex == (blockStart.Length - 1))
            {
                return (String.Empty, -1);
            }
            // If blockEnd does not occur after startIndex, endIndex is -1, the length below is
            // negative and Substring throws.
            int endIndex = text.IndexOf(blockEnd, startIndex);
            var block = text.Substring(startIndex, endIndex - startIndex);

            if (deleteQuotes)
            {
                block = block.Replace("\"", String.Empty);
            }
            return (block, endIndex);
        }

        public static void AddFieldDefinition(string docType, FieldDefinition newFieldDef)
        {
            // Acts only on a definition that is already cached, and ignores a field whose
            // upper-cased name is already present.
            if (docDefs.TryGetValue(docType, out DocDefinition docDef))
            {
                if (!docDef.FieldDefs.TryGetValue(newFieldDef.Name.ToUpper(), out FieldDefinition name))
                {
                    docDef.FieldDefs.Add(newFieldDef.Name.ToUpper(), newFieldDef);
                }
            }
        }
    }
}
