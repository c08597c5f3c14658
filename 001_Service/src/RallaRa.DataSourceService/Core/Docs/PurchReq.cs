/*
 * Sets the field and grid-column order of the PurchReq document for the Doc base class; compared
 * with IODemReq it lists EXPCENTER and CUR and uses PRICE where that type has COST.
 */
using QuataVik.Enterpise.Service.Core.Base;
using System.Collections.Generic;

namespace QuataVik.Enterpise.Service.Core.Docs
{
    public class PurchReq : Doc
    {
        public PurchReq(SQLServerDBService dbService) : base(dbService) { }

        public override object LoadDoc(int isn, bool forApproval = false)
        {
            return (PurchReq)base.LoadDoc(isn, forApproval);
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
                {"EXPCENTER", 6},
                {"REQPERS", 7},
                {"CUR", 8},
                {"DUEDATE", 9},
                {"PRIORITY", 10},
                {"COMMENT", 11},
                {"APPRINFOSENDER", 12},
                {"APPRINFOSUM", 13},
                {"APPRINFOSENDDATE", 14},
                {"APPRINFOSENDCOMMENT", 15},
                {"MEMO", 16},
            };
        }

        protected override Dictionary<string, int> ColumnsWithOrder(string GridName)
        {
            Dictionary<string, int> dict = new Dictionary<string, int>
            {
                { "CODE", 12},
                { "SUM", 21},
                { "QUANTITY", 31},
                { "MEASURE", 41},
                { "PRICE", 51},
            };

            // The comparison is exact and case-sensitive: "MTLIST" yields six columns with DESCR
            // at 63, while any other grid name, null included, yields five.
            if (GridName == "MTLIST")
                dict.Add("DESCR", 63);

            return dict; 
        }
    }
}
