/*
 * Sets the display order of the IODemReq document's fields and grid columns for the Doc base
 * class, and casts the loaded result to this type.
 */
using QuataVik.Enterpise.Service.Core.Base;
using System.Collections.Generic;

namespace QuataVik.Enterpise.Service.Core.Docs
{
    public class IODemReq : Doc
    {
        public IODemReq(SQLServerDBService dbService) : base(dbService) { }

        public override object LoadDoc(int isn, bool forApproval = false)
        {
            return (IODemReq)base.LoadDoc(isn, forApproval);
        }

        protected override Dictionary<string, int> FieldsWithOrder()
        {
            return new Dictionary<string, int>()
            {
                {"DIVISION", 1},
                {"DATE", 2},
                {"DOCNUM", 3},
                {"BUDGET", 4},
                {"BITEM", 5},
                {"REQUESTER", 6},
                {"REQPERS", 7},
                {"COMMENT", 8},
                {"DUEDATE", 9},
                {"PRIORITY", 10},
                {"APPRINFOSENDER", 11},
                {"APPRINFOSUM", 12},
                {"APPRINFOSENDDATE", 13},
                {"APPRINFOSENDCOMMENT", 14},
                {"MEMO", 15},
            };
        }

        /// <summary>
        /// GridName is not consulted, so every grid gets the same six columns, with orders spaced
        /// out as 12, 21, 31, 41, 51 and 63.
        /// </summary>
        protected override Dictionary<string, int> ColumnsWithOrder(string GridName)
        {
            return new Dictionary<string, int>
            {
                { "CODE", 12},
                { "SUM", 21},
                { "QUANTITY", 31},
                { "MEASURE", 41},
                { "COST", 51},
                { "DESCR", 63},
            };
        }
    }
}
