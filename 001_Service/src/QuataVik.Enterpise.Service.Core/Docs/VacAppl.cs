/*
 * Vacation application document built on Doc. After loading, it adds two derived fields: an
 * employee name copied from the employee number field, and a vacation type text chosen from the
 * unpaid-leave flag and the request language. The flag itself is then dropped. Each new field
 * definition is registered in DocDefinitionsCache under this document type. UpdateDocBody and
 * UpdateFolder write the APPRSTATUS value into the document body and into the folder spec.
 */
using QuataVik.Enterpise.Service.Core.Base;
using QuataVik.Enterpise.Service.Entities.Enums;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service.Core.Docs
{
    public class VacAppl : Doc
    {
        public VacAppl(SQLServerDBService dbService) : base(dbService) { }

        /// <summary>
        /// Returns the base-loaded document cast to VacAppl; any other object type makes the cast
        /// throw InvalidCastException.
        /// </summary>
        public override object LoadDoc(int isn, bool forApproval = false)
        {
            return (VacAppl)base.LoadDoc(isn, forApproval);
        }

        /// <summary>
        /// Positions start at 2 because EMPLNAME, added later, takes position 1.
        /// </summary>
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
            // EMPLNAME receives EMPLNUMBER's value before the next line overwrites it with the
            // code, so swapping these two lines would copy the code instead.
            Field employeeNameField = new Field(fieldDef, Fields["EMPLNUMBER"].value);
            Fields.Add("EMPLNAME", employeeNameField);
            Fields["EMPLNUMBER"].value = Fields["EMPLNUMBER"].code;
        }

        private void AddVacationType()
        {
            FieldDefinition fieldDef = new FieldDefinition("VACTYPE", "Արձակուրդի տեսակ", "Vacation Type", "C(150)");
            // Order 5 reuses the slot UNPAIDLEAVE held, since that flag is removed at the end of
            // this method.
            fieldDef.Order = 5;
            DocDefinitionsCache.AddFieldDefinition(DocDef.DocType, fieldDef);
            // The unboxing cast throws if UNPAIDLEAVE is null or not a bool; the flag picks the
            // wording, and the request culture picks Armenian or English.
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
            using var cmd = dbService.Connection.CreateCommand();
            // Only the APPRSTATUS value inside fBODY is replaced, through the database function,
            // so the other values in the body stay as stored.
            cmd.CommandText = @"
                    update DOCS
                    set fBODY = dbo.asf_UpdateRekvValue(fBODY, 'APPRSTATUS', @ApprStatus)
                    where fISN = @ISN";
            cmd.Parameters.AddWithValue("@ISN", ISN);
            cmd.Parameters.AddWithValue("@ApprStatus", Fields["APPRSTATUS"].value.ToString());
            await cmd.ExecuteNonQueryAsync();
        }

        // Հաստատման կարգավիճակը թղթապանակի 41-րդ դիրքում է (VacationApplication.ConstructFolderSpec)
        protected override async Task UpdateFolder()
        {
            using var cmd = dbService.Connection.CreateCommand();
            // stuff replaces the character at position 41 of fSPEC with the status text, only on
            // this document's row in the VacationApplication folder.
            cmd.CommandText = @"
                    update FOLDERS
                      set fSPEC = stuff(fSPEC, 41, 1, @ApprStatus)
                    where fFOLDERID = 'VacationApplication'
                    and fISN = @ISN";
            cmd.Parameters.AddWithValue("@ISN", ISN);
            cmd.Parameters.AddWithValue("@ApprStatus", Fields["APPRSTATUS"].value.ToString());
            await cmd.ExecuteNonQueryAsync();
        }

        protected override async Task Action(short approverSUID)
        {

        }
    }
}
