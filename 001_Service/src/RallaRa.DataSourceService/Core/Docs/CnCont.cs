/*
 * Defines the CnCont document type for the Doc base: a fixed field order, a typed cast on load,
 * and one extra PARTNAME field built from the loaded value of PARTNER.
 */
using QuataVik.Enterpise.Service.Core.Base;
using System.Collections.Generic;

namespace QuataVik.Enterpise.Service.Core.Docs
{
    public class CnCont : Doc
    {
        public CnCont(SQLServerDBService dbService) : base(dbService) { }

        /// <summary>
        /// The cast requires base.LoadDoc to return an object of this type; anything else throws
        /// InvalidCastException.
        /// </summary>
        public override object LoadDoc(int isn, bool forApproval = false)
        {
            return (CnCont)base.LoadDoc(isn, forApproval);
        }

        protected override Dictionary<string, int> FieldsWithOrder()
        {
            // Order 9 is left free here for PARTNAME, which AddPartnerName places between PARTNER
            // and CUR.
            return new Dictionary<string, int>()
            {
                {"DIVISION", 1},
                {"TYPECNTR", 2},
                {"CODE", 3},
                {"NAME", 4},
                {"ENAME", 5},
                {"STARTDATE", 6},
                {"ENDDATE", 7},
                {"PARTNER", 8},
                {"CUR", 10},
                {"AGREESUM", 11},
                {"OTHERGROUP", 12},
                {"OTHERGROUP2", 13},
                {"RESP", 14},
                {"SIGNEDDEP", 15},
                {"LOCATION", 16},
                {"VALDATE", 17},
                {"APPRINFOSENDDATE", 18},
                {"APPRINFOSENDER", 19},
                {"APPRINFOSENDCOMMENT", 20},
            };
        }

        protected override void AddCustomRekvizits()
        {
            AddPartnerName();
        }

        private void AddPartnerName()
        {
            FieldDefinition def = new FieldDefinition("PARTNAME", "Գործընկերոջ անվանում", "Partner name", "C(150)")
            {
                Order = 9
            };

            DocDefinitionsCache.AddFieldDefinition(DocDef.DocType, def);

            // PARTNAME takes PARTNER's current value before the next steps overwrite PARTNER's
            // value with its code, so these steps must stay in this order.
            Field f = new Field(def, Fields["PARTNER"].value);

            Fields.Add("PARTNAME", f);

            Fields["PARTNER"].value = Fields["PARTNER"].code;
        }
    }
}
