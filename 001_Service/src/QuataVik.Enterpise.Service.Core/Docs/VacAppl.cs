using QuataVik.Enterpise.Service.Core.Base;
using QuataVik.Enterpise.Service.Entities.Enums;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service.Core.Docs
{
    public class VacAppl : Doc
    {
        public VacAppl(SQLServerDBService dbService) : base(dbService) { }

        public override object LoadDoc(int isn, bool forApproval = false)
        {
            return (VacAppl)base.LoadDoc(isn, forApproval);
        }

        protected override Dictionary<string, int> FieldsWithOrder()
        {
            return new Dictionary<string, int>()
            {
                {"EMPLNUMBER", 2},
                {"STARTDATE", 3 },
                {"ENDDATE", 4 },
                {"UNPAIDLEAVE", 5 },
                {"COMMENT", 6 },
                {"APPRINFOSENDER", 7 },
                {"APPRINFOSENDDATE", 8 },
                {"APPRINFOSENDCOMMENT", 9 },
                {"MEMO", 10 },
            };
        }


        protected override void AddCustomRekvizits()
        {
            AddEmployeeName();
            AddVacationType();
        }

        private void AddEmployeeName()
        {
            FieldDefinition fieldDef = new FieldDefinition("EMPLNAME", "Աշխատակից", "Employee", "C(150)");
            fieldDef.Order = 1;
            DocDefinitionsCache.AddFieldDefinition(DocDef.DocType, fieldDef);
            Field employeeNameField = new Field(fieldDef, Fields["EMPLNUMBER"].value);
            Fields.Add("EMPLNAME", employeeNameField);
            Fields["EMPLNUMBER"].value = Fields["EMPLNUMBER"].code;
        }

        private void AddVacationType()
        {
            FieldDefinition fieldDef = new FieldDefinition("VACTYPE", "Արձակուրդի տեսակ", "Vacation Type", "C(150)");
            fieldDef.Order = 5;
            DocDefinitionsCache.AddFieldDefinition(DocDef.DocType, fieldDef);
            if ((bool)Fields["UNPAIDLEAVE"].value)
            {
                Fields.Add("VACTYPE", new Field(fieldDef, dbService.RequestCulture() == Language.Armenian ? "Չվճարվող" : "Unpaid leave"));
            }
            else
            {
                Fields.Add("VACTYPE", new Field(fieldDef, dbService.RequestCulture() == Language.Armenian ? "Հերթական" : "Serial"));
            }

            Fields.Remove("UNPAIDLEAVE");
        }

        protected override async Task UpdateDocBody()
        {
            await base.UpdateDocBody();
        }

        protected override async Task UpdateFolder()
        {
            await base.UpdateFolder();
        }

        protected override async Task Action(short approverSUID)
        {

        }
    }
}
