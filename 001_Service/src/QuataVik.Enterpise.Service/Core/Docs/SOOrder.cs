/*
 * Loads an SOOrder document for display and reshapes its header fields. When such a document is
 * acted on at state 2, it posts its material and service rows as order operations, due-date
 * revisions and contract facts, then updates the completion flags of the referenced PurchReq
 * documents. FieldsWithOrder, ColumnsWithOrder and AddCustomRekvizits decide how fields and grid
 * columns are presented; AddCustomRekvizits also replaces the supplier code and the raw sum fields
 * with derived text fields. On the posting path, Action calls StoreOperations, which posts
 * materials, then services, then contract facts. The SS steps write generated row ids back into
 * ORDGROWS and ORDSRVGROWS rows, and later steps read those ids through each visible row's
 * INGRPROW index, so that order must be kept. All SQL runs on dbService.Connection, and the folder
 * and body updates write status and flags into FOLDERS specs and DOCS bodies.
 */
using QuataVik.Enterpise.Service.Core.Base;
using QuataVik.Enterpise.Service.DAL;
using QuataVik.Enterpise.Service.Entities;
using QuataVik.Enterpise.Service.Entities.Enums;
using Microsoft.AspNetCore.Http;
using System.Data.SqlClient;
using QuataVik.Enterpise.Service.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service.Core.Docs
{
    /// <summary>
    /// Doc subclass for this document type; it works on the Fields and Grids collections inherited
    /// from Doc and adds display reshaping and posting logic.
    /// </summary>
    public class SOOrder : Doc
    {
        public SOOrder(SQLServerDBService dbService) : base(dbService) { }
        public override object LoadDoc(int isn, bool forApproval = false)
        {
            // The base result is cast to SOOrder, so if the base load returns an object of another
            // type this throws InvalidCastException.
            return (SOOrder)base.LoadDoc(isn, forApproval);
        }

        /// <summary>
        /// Keys are header field codes and values are their display ranks, from 1 to 19.
        /// </summary>
        protected override Dictionary<string, int> FieldsWithOrder()
        {
            return new Dictionary<string, int>
            {
                {"DATE", 1},
                {"DOCNUM", 2},
                {"SUPPLIER", 3},
                {"CUR", 4},
                {"DOGOVOR", 5},
                {"COMMENT", 6},
                {"DUEDATE", 7},
                {"SNAME", 8},
                {"RPERSON", 9},
                {"SUMNDS", 10},
                {"SUMALL", 11},
                {"REQUESTER", 12},
                {"REQPERS", 13},
                {"SRVSUMNDS", 14},
                {"SRVSUMALL", 15},
                {"APPRINFOSENDDATE", 16},
                {"APPRINFOSENDER", 17},
                {"APPRINFOSENDCOMMENT", 18},
                {"MEMO", 19},
            };
        }

        /// <summary>
        /// Returns null in approval mode and for any grid other than ORDERROWS and SERVICES; the
        /// ranks leave gaps (12, 21, 31, ...).
        /// </summary>
        protected override Dictionary<string, int> ColumnsWithOrder(string GridName)
        {
            if (_forApproval) return null;
            if (GridName == "ORDERROWS")
            {
                return new Dictionary<string, int>
                {
                    {"MTCODE", 12},
                    {"SUM", 21},
                    {"COUNT", 31},
                    {"SOUNITCODE", 41},
                    {"PRICE", 51},
                    {"DESCR", 63},
                };
            }
            if (GridName == "SERVICES")
            {
                return new Dictionary<string, int>
                {
                    {"NAME", 12},
                    {"CURSUM", 21},
                    {"QNTUNIT", 31},
                    {"COUNT", 41},
                    {"PRICE", 51},
                    {"CODE", 63},
                };
            }
            return null;
        }

        /// <summary>
        /// AddSupplierName runs before AddTotalSums; each registers its new FieldDefinitions in
        /// DocDefinitionsCache under this document type before adding the matching fields.
        /// </summary>
        protected override void AddCustomRekvizits()
        {
            AddSupplierName();
            AddTotalSums();
        }
        private void AddSupplierName()
        {
            // The supplier name field is given order 2 so it can rank among the header fields.
            FieldDefinition SupplNameFieldDef = new FieldDefinition("SUPPLNAME", "Մատակարար", "Supplier", "C(150)");
            SupplNameFieldDef.Order = 2;
            DocDefinitionsCache.AddFieldDefinition(DocDef.DocType, SupplNameFieldDef);
            string SupplName;
            using (SqlCommand cmd = dbService.Connection.CreateCommand())
            {
                // Only the column name is chosen by request culture, fNAME for Armenian and fENAME
                // otherwise; the partner code is passed as a parameter.
                cmd.CommandText = $@"select {(dbService.RequestCulture() == Language.Armenian ? "fNAME" : "fENAME")} 
 from PARTNERS 
where fCODE = @Code 
";
                cmd.Parameters.AddWithValue("@Code", Fields["SUPPLIER"].value);
                // The scalar query runs once in either branch, and its text is converted with
                // ToArmenianUnicode for Armenian and ToRussianUnicode otherwise.
                SupplName = dbService.RequestCulture() == Language.Armenian ? ((string)cmd.ExecuteScalar()).ToArmenianUnicode() : ((string)cmd.ExecuteScalar()).ToRussianUnicode();
            }
            Field SupplNameField = new Field(SupplNameFieldDef, SupplName);
            this.Fields.Add("SUPPLNAME", SupplNameField);
            // After the lookup the supplier code field is dropped, so only the readable name
            // remains among the fields.
            this.Fields.Remove("SUPPLIER");
        }
        private void AddTotalSums()
        {
            // Missing sum fields are added as 0m so that the decimal casts below do not fail on
            // absent keys.
            if (!this.Fields.ContainsKey("SRVSUMALL")) this.Fields.Add("SRVSUMALL", new Field(this.DocDef.FieldDefs["SRVSUMALL"], 0m));
            if (!this.Fields.ContainsKey("SRVSUMNDS")) this.Fields.Add("SRVSUMNDS", new Field(this.DocDef.FieldDefs["SRVSUMNDS"], 0m));
            if (!this.Fields.ContainsKey("SUMALL")) this.Fields.Add("SUMALL", new Field(this.DocDef.FieldDefs["SUMALL"], 0m));
            if (!this.Fields.ContainsKey("SUMNDS")) this.Fields.Add("SUMNDS", new Field(this.DocDef.FieldDefs["SUMNDS"], 0m));

            FieldDefinition TotalSumFieldDef = new FieldDefinition("TOTALSUM", "Ընդհանուր գումար (ՆԱ+Ծ)", "Total sum (Materials+Services)", "C(100)");
            TotalSumFieldDef.Order = 10;
            DocDefinitionsCache.AddFieldDefinition(DocDef.DocType, TotalSumFieldDef);
            // N2 formatting follows the current culture. For example, with SUMALL 1200.5 and
            // SRVSUMALL 300 under comma grouping this gives "1,500.50 (1,200.50+300.00)".
            Field TotalSumField = new Field(TotalSumFieldDef, ((decimal)this.Fields["SUMALL"].value + (decimal)this.Fields["SRVSUMALL"].value).ToString("N2")
                    + " (" + ((decimal)this.Fields["SUMALL"].value).ToString("N2") + "+" + ((decimal)this.Fields["SRVSUMALL"].value).ToString("N2") + ")");
            this.Fields.Add("TOTALSUM", TotalSumField);
            // The raw material and service totals are removed once they are folded into TOTALSUM.
            this.Fields.Remove("SUMALL");
            this.Fields.Remove("SRVSUMALL");

            FieldDefinition SumvatFieldDef = new FieldDefinition("SUMVAT", "Գումար ԱԱՀ", "VAT sum", "C(100)");
            SumvatFieldDef.Order = 11;
            DocDefinitionsCache.AddFieldDefinition(DocDef.DocType, SumvatFieldDef);
            // For example, SUMNDS 200 and SRVSUMNDS 50 give "250.00"; the two raw VAT fields are
            // then removed.
            Field SumvatField = new Field(SumvatFieldDef, ((decimal)this.Fields["SUMNDS"].value + (decimal)this.Fields["SRVSUMNDS"].value).ToString("N2"));
            this.Fields.Add("SUMVAT", SumvatField);
            this.Fields.Remove("SUMNDS");
            this.Fields.Remove("SRVSUMNDS");
        }

        protected override async Task UpdateFolder()
        {
            // The folder element is found by DOCNUM in the SOOrder folder, but the update below
            // selects the row by this document's ISN.
            var folderEl = await dbService.FolderRepository.FolderElPropAsync("SOOrder", (string)Fields["DOCNUM"].value);
            string Spec = folderEl.Spec;
            // Stuff is called with length 1 at positions 24, 25 and 26 to place the approval
            // status code and then "1" or "0" for ISCMPLMT and ISCMPLS.
            Spec = Spec.Stuff(24, 1, Fields["APPRSTATUS"].code);
            Spec = Spec.Stuff(25, 1, (bool)Fields["ISCMPLMT"].value ? "1" : "0");
            Spec = Spec.Stuff(26, 1, (bool)Fields["ISCMPLS"].value ? "1" : "0");
            using (SqlCommand cmd = dbService.Connection.CreateCommand())
            {
                cmd.CommandText = @"
                    update FOLDERS
                      set fSPEC = @Spec
                    where fFOLDERID = @FolderID
                    and fISN = @ISN";
                cmd.Parameters.AddWithValue("@Spec", Spec);
                cmd.Parameters.AddWithValue("@FolderID", "SOOrder");
                cmd.Parameters.AddWithValue("@ISN", this.ISN);

                await cmd.ExecuteNonQueryAsync();
            }
        }
        protected override async Task UpdateDocBody()
        {
            using (SqlCommand cmd = dbService.Connection.CreateCommand())
            {
                // The nested asf_UpdateRekvValue calls apply ISCMPLMT first (innermost), then
                // ISCMPLS, then APPRSTATUS to the same fBODY value.
                cmd.CommandText = @"
                    update DOCS
                        set fBODY = dbo.asf_UpdateRekvValue(
                                        dbo.asf_UpdateRekvValue(
                                            dbo.asf_UpdateRekvValue(fBODY, 'ISCMPLMT', @IsCmplMT)
                                            , 'ISCMPLS', @IsCmplS)
                                        , 'APPRSTATUS', @ApprStatus
                                    )
                    where fISN = @ISN";
                cmd.Parameters.AddWithValue("@IsCmplMT", (bool)Fields["ISCMPLMT"].value ? "1" : "0");
                cmd.Parameters.AddWithValue("@IsCmplS", (bool)Fields["ISCMPLS"].value ? "1" : "0");
                cmd.Parameters.AddWithValue("@ApprStatus", Fields["APPRSTATUS"].code.ToString());
                cmd.Parameters.AddWithValue("@ISN", this.ISN);

                await cmd.ExecuteNonQueryAsync();
            }
        }

        protected override async Task Action(short approverSUID)
        {
            // Posting happens only at state 2. Each completion flag is set to true when its grid
            // is empty; for example, a document with no service rows gets ISCMPLS true before
            // anything is stored.
            if (State == 2)
            {
                Fields["ISCMPLMT"].value = Grids["ORDERROWS"].Rows.Count == 0;
                Fields["ISCMPLS"].value = Grids["SERVICES"].Rows.Count == 0;
                await StoreOperations(approverSUID);
            }
        }

        private async Task StoreOperations(short approverSUID)
        {
            // Materials are posted before services, and contract facts come last, only when
            // DOGOVOR is non-blank and its contract loads.
            await StoreMTOperations(approverSUID);

            await StoreServOperations(approverSUID);

            // The value is converted with ToString before the blank check, so a null DOGOVOR value
            // would throw NullReferenceException here.
            if (!string.IsNullOrWhiteSpace(Fields["DOGOVOR"].value.ToString()))
            {
                var contr = await dbService.ContractRepository.LoadContract((int)Fields["DOGOVOR"].value);
                if (contr != null)
                {
                    // ContractManager is initialised with this ISN, the latest row due date and
                    // "000" twice before facts are registered and Check runs.
                    dbService.ContractManager.Init(ISN, GetDocMaxDueDate(), (string)Fields["DOCNUM"].value, (string)Fields["COMMENT"].value, approverSUID, "000", "000");
                    await RegistContractFacts();
                    await dbService.ContractManager.Check();
                }
            }
        }
        /// <summary>
        /// Scans both grids for the latest DUEDATE and returns DateTime.MinValue when both grids
        /// are empty.
        /// </summary>
        private DateTime GetDocMaxDueDate()
        {
            DateTime MaxDueDate = DateTime.MinValue;
            foreach (Dictionary<string, Field> Row in Grids["ORDERROWS"].Rows)
            {
                if (MaxDueDate < (DateTime)Row["DUEDATE"].value) MaxDueDate = (DateTime)Row["DUEDATE"].value;
            }
            foreach (Dictionary<string, Field> Row in Grids["SERVICES"].Rows)
            {
                if (MaxDueDate < (DateTime)Row["DUEDATE"].value) MaxDueDate = (DateTime)Row["DUEDATE"].value;
            }
            return MaxDueDate;
        }

        private async Task RegistContractFacts()
        {
            // The contract is loaded again here only to take its ISN.
            int ContrISN = (await dbService.ContractRepository.LoadContract((int)Fields["DOGOVOR"].value)).ISN;
            string CurCode = Fields["CUR"].code.ToString();
            // SumInAmdWithVAT stays 0 unless the currency code is "000"; in that case it takes
            // each row's SumAll.
            decimal SumInAmdWithVAT = default;
            foreach (var Row in Grids["ORDGROWS"].Rows)
            {
                // For example, SUM 100, SUMNDS 20 and COUNT 4 give SumAll 120 and Price 30; a
                // COUNT of 0 throws DivideByZeroException.
                decimal SumAll = (decimal)Row["SUM"].value + (decimal)Row["SUMNDS"].value;
                decimal Price = SumAll / (decimal)Row["COUNT"].value;
                if (CurCode == "000") SumInAmdWithVAT = SumAll;
                // Material rows are registered with class "1" keyed by MTCODE and measured by
                // SOMEASURE; the service loop below uses "2", CODE and QNTUNIT.
                await dbService.ContractManager.StoreContrHi("W", ContrISN, "B", "1", Row["MTCODE"].code
                                                         , (string)Row["MTNAME"].value, "D", "STR", (decimal)Row["COUNT"].value, (string)Row["SOMEASURE"].value, SumInAmdWithVAT
                                                         , CurCode, SumAll, Price, ContrISN, true);
            }
            foreach (var Row in Grids["ORDSRVGROWS"].Rows)
            {
                decimal SumAll = (decimal)Row["SUM"].value + (decimal)Row["SUMNDS"].value;
                decimal Price = SumAll / (decimal)Row["COUNT"].value;
                if (CurCode == "000") SumInAmdWithVAT = SumAll;
                await dbService.ContractManager.StoreContrHi("W", ContrISN, "B", "2", Row["CODE"].code
                                                         , (string)Row["NAME"].value, "D", "STR", (decimal)Row["COUNT"].value, (string)Row["QNTUNIT"].value, SumInAmdWithVAT
                                                         , CurCode, SumAll, Price, ContrISN, true);
            }
        }

        private async Task StoreServOperations(short approverSUID)
        {
            // SS operations run first because StoreServBaseOperations reads the ROWID values they
            // write into ORDSRVGROWS.
            await StoreServSSOperations(approverSUID);

            await StoreServBaseOperations(approverSUID);

            await UpdateSOBaseDocForSrv(approverSUID, "CheckServiceToCmpl", dbService.Resources.SOrdCreated());
        }
        private async Task UpdateSOBaseDocForSrv(short approverSUID, string Message, string MessageForLog)
        {
            // Collects the distinct base order ISNs referenced by service rows; rows without
            // ORDNUM are skipped, and an empty set leaves UpdateSOBaseDocState with nothing to do.
            var OrderISNs = new HashSet<int>();
            foreach (var Row in Grids["SERVICES"].Rows)
            {
                if (!string.IsNullOrWhiteSpace(Row["ORDNUM"].code))
                {
                    var OrderISN = await dbService.FolderRepository.GetISN("SOBase", Row["ORDNUM"].code);
                    if (!OrderISNs.Contains(OrderISN)) OrderISNs.Add(OrderISN);
                }
            }
            await UpdateSOBaseDocState(approverSUID, OrderISNs, Message, MessageForLog);
        }
        private async Task StoreServBaseOperations(short approverSUID)
        {
            foreach (var Row in Grids["SERVICES"].Rows)
            {
                int OrderISN;
                decimal Price;
                string Currency;
                // Rows with ORDNUM resolve their base order by document number; other rows take
                // their order from the linked ORDSRVGROWS row id.
                if (!string.IsNullOrWhiteSpace(Row["ORDNUM"].code))
                {
                    OrderISN = await dbService.FolderRepository.GetISN("SOBase", Row["ORDNUM"].code);
                    (Price, Currency) = await dbService.SCMRepository.GetOrderPropertiesForService(OrderISN, Row["CODE"].code, (string)Row["NAME"].value, (decimal)Row["PRICE"].value);
                    // A PR operation with C/POC is stored against the base order. Its row link is
                    // the ROWID of the ORDSRVGROWS row at index INGRPROW, which
                    // StoreServSSOperations filled in.
                    await dbService.SCMRepository.StoreOrderHIOpAsync("PR", (DateTime)Fields["DATE"].value, OrderISN, ISN, Row["CODE"].code, (string)Row["NAME"].value
                                                                    , Currency, Price, (string)Row["QNTUNIT"].value, "C", "POC", (decimal)Row["COUNT"].value, (decimal)Row["PRICE"].value
                                                                    , (decimal)Row["CURSUM"].value, (int)Grids["ORDSRVGROWS"].Rows[(int)Row["INGRPROW"].value]["ROWID"].value
                                                                    , approverSUID, "", null, "");
                }
                else
                {
                    // Without ORDNUM, the order ISN, price and currency all come from the order
                    // row already identified by the linked ROWID.
                    int mt;
                    (mt, Price, Currency) = await dbService.SCMRepository.GetOrderPropertiesForServiceByRowID((int)Grids["ORDSRVGROWS"].Rows[(int)Row["INGRPROW"].value]["ROWID"].value);
                    OrderISN = mt;
                }

                // Every service row, on either branch, also gets a BS operation with D/REQ.
                await dbService.SCMRepository.StoreOrderHIOpAsync("BS", (DateTime)Fields["DATE"].value, OrderISN, ISN, Row["CODE"].code, (string)Row["NAME"].value
                                                                , Currency, Price, (string)Row["QNTUNIT"].value, "D", "REQ", (decimal)Row["COUNT"].value, (decimal)Row["PRICE"].value
                                                                , (decimal)Row["CURSUM"].value, (int)Grids["ORDSRVGROWS"].Rows[(int)Row["INGRPROW"].value]["ROWID"].value
                                                                , approverSUID, "", null, "");
            }
        }

        private async Task StoreServSSOperations(short approverSUID)
        {
            foreach (Dictionary<string, Field> Row in Grids["ORDSRVGROWS"].Rows)
            {
                Field RowIDField = Row["ROWID"];
                // Each grouped service row is stored as an SS operation with this ISN as both
                // order and base and -1 as row link. The returned row id is written into the row's
                // ROWID for later steps.
                int RowID = await dbService.SCMRepository.StoreOrderHIOpAsync("SS", (DateTime)Fields["DATE"].value, ISN, ISN, Row["CODE"].code, (string)Row["NAME"].value
                                                , Fields["CUR"].code, (decimal)Row["PRICE"].value, (string)Row["QNTUNIT"].value, "D", "REQ", (decimal)Row["COUNT"].value
                                                , (decimal)Row["PRICE"].value, (decimal)Row["SUM"].value, -1
                                                , approverSUID, "", (DateTime)Row["DUEDATE"].value, Row["RPERSON"].code);
                RowIDField.value = RowID;
            }
        }

        private async Task StoreMTOperations(short approverSUID)
        {
            // The order matters: SS operations assign ROWID values that the base operations, the
            // due-date revisions and later steps all read.
            await StoreMTSSOperations();

            await StoreMTBaseOperations();

            await StoreDueDateRvsOperations();

            await UpdateSOBaseDocForMT(approverSUID, "CheckMaterialToCmpl", dbService.Resources.SOrdCreated());
        }
        private async Task UpdateSOBaseDocForMT(short approverSUID, string Message, string MessageForLog)
        {
            // Same de-duplication as the service variant, but over ORDERROWS.
            var OrderISNs = new HashSet<int>();
            foreach (var Row in Grids["ORDERROWS"].Rows)
            {
                if (!string.IsNullOrWhiteSpace(Row["ORDNUM"].code))
                {
                    var OrderISN = await dbService.FolderRepository.GetISN("SOBase", Row["ORDNUM"].code);
                    if (!OrderISNs.Contains(OrderISN)) OrderISNs.Add(OrderISN);
                }
            }
            await UpdateSOBaseDocState(approverSUID, OrderISNs, Message, MessageForLog);
        }

        private async Task StoreDueDateRvsOperations()
        {
            // Inserts one DUEDATEREVISION row per grouped material row, using the ROWID assigned
            // by StoreMTSSOperations. The document date is sent as a yyyyMMdd string, while the
            // due date is sent as a DateTime.
            foreach (Dictionary<string, Field> Row in Grids["ORDGROWS"].Rows)
            {
                using (SqlCommand cmd = dbService.Connection.CreateCommand())
                {
                    cmd.CommandText = @"
                        insert into DUEDATEREVISION
                            (fBASE, fROWID, fDATE, fQUANTITY, fDUEDATE)
                        values
                            (@ISN, @RowID, @Date, @Count, @DueDate)";
                    cmd.Parameters.AddWithValue("@ISN", this.ISN);
                    cmd.Parameters.AddWithValue("@RowID", (int)Row["ROWID"].value);
                    cmd.Parameters.AddWithValue("@Date", ((DateTime)Fields["DATE"].value).ToString("yyyyMMdd"));
                    cmd.Parameters.AddWithValue("@Count", (decimal)Row["COUNT"].value);
                    cmd.Parameters.AddWithValue("@DueDate", (DateTime)Row["DUEDATE"].value);

                    await cmd.ExecuteNonQueryAsync();
                }
            }
        }

        private async Task StoreMTBaseOperations()
        {
            foreach (Dictionary<string, Field> Row in Grids["ORDERROWS"].Rows)
            {
                // Rows with ORDNUM post against the base order's item, while rows without it post
                // against the item already linked by row id.
                if (!string.IsNullOrWhiteSpace(Row["ORDNUM"].code))
                {
                    int BaseOrderISN = await dbService.FolderRepository.GetISN("SOBase", Row["ORDNUM"].code);
                    // The match uses material ISN, price and unit price with VAT rounded to 2
                    // places; for example, SUM 100, SUMNDS 20 and COUNT 7 give 17.14.
                    OrderItem orderBO = await dbService.SCMRepository.GetMostSimilarOrderItemAsync("PR", "PRA", "D", BaseOrderISN
                                                                                                , await dbService.FolderRepository.GetISN("Material", Row["MTCODE"].code), (decimal)Row["PRICE"].value
                                                                                                , null, "", "", "", 0m, 0m, null
                                                                                                , Math.Round(((decimal)Row["SUM"].value + (decimal)Row["SUMNDS"].value) / (decimal)Row["COUNT"].value, 2));
                    // When no similar item exists, a new OrderItem is built for the base order. A
                    // SOUSEFULDATE equal to DateTime.MinValue is treated as no date.
                    if (orderBO == null)
                    {
                        DateTime? SOUsefulDate = null;
                        if ((DateTime)Row["SOUSEFULDATE"].value != DateTime.MinValue) SOUsefulDate = (DateTime)Row["SOUSEFULDATE"].value;
                        orderBO = new OrderItem
                        {
                            OrderISN = BaseOrderISN,
                            MTISN = await dbService.FolderRepository.GetISN("Material", Row["MTCODE"].code.ToString()),
                            Price = (decimal)Row["PRICE"].value,
                            LifeDate = SOUsefulDate,
                            Group1 = (string)Row["SOGROUP1"].value,
                            Group2 = Row["SOGROUP2"].code,
                            Group3 = (string)Row["SOGROUP3"].value,
                            NumberProperty1 = (decimal)Row["SONUMGROUP1"].value,
                            NumberProperty2 = (decimal)Row["SONUMGROUP2"].value,
                            ResponsiblePerson = Row["RPERSON"].code
                        };
                    }
                    // Two operations are stored against the same item, BS with REQ/D and PR with
                    // POC/C, both linked to the ORDGROWS row at index INGRPROW.
                    await dbService.SCMRepository.StoreOrderOpAsync(orderBO, (DateTime)Fields["DATE"].value, "BS", this.ISN,
                                                                                        "REQ", "D", Row["SOUNITCODE"].code
                                                                                        , (decimal)Row["COUNT"].value, (decimal)Row["PRICE"].value, (int)Grids["ORDGROWS"].Rows[(int)Row["INGRPROW"].value]["ROWID"].value, -1);
                    await dbService.SCMRepository.StoreOrderOpAsync(orderBO, (DateTime)Fields["DATE"].value, "PR", this.ISN,
                                                                                        "POC", "C", Row["SOUNITCODE"].code
                                                                                        , (decimal)Row["COUNT"].value, (decimal)Row["PRICE"].value, (int)Grids["ORDGROWS"].Rows[(int)Row["INGRPROW"].value]["ROWID"].value, -1);
                }
                else
                {
                    // Without ORDNUM the item is loaded by the linked ROWID and only the BS
                    // operation is stored.
                    OrderItem orderBO = await dbService.SCMRepository.LoadOrderItemByRowIdAsync((int)Grids["ORDGROWS"].Rows[(int)Row["INGRPROW"].value]["ROWID"].value);
                    await dbService.SCMRepository.StoreOrderOpAsync(orderBO, (DateTime)Fields["DATE"].value, "BS", this.ISN,
                                                                                        "REQ", "D", Row["SOUNITCODE"].code
                                                                                        , (decimal)Row["COUNT"].value, (decimal)Row["PRICE"].value, (int)Grids["ORDGROWS"].Rows[(int)Row["INGRPROW"].value]["ROWID"].value, -1);
                }
            }
        }

        private async Task StoreMTSSOperations()
        {
            foreach (Dictionary<string, Field> Row in Grids["ORDGROWS"].Rows)
            {
                DateTime? SOUsefulDate = null;
                // DateTime.MinValue in SOUSEFULDATE means no life date, so LifeDate stays null.
                if ((DateTime)Row["SOUSEFULDATE"].value != DateTime.MinValue) SOUsefulDate = (DateTime)Row["SOUSEFULDATE"].value;
                var orderBO = new OrderItem
                {
                    OrderISN = ISN,
                    MTISN = await dbService.FolderRepository.GetISN("Material", Row["MTCODE"].code.ToString()),
                    Price = (decimal)Row["PRICE"].value,
                    MeasurementUnit = Row["SOUNITCODE"].code,
                    LifeDate = SOUsefulDate,
                    Group1 = (string)Row["SOGROUP1"].value,
                    Group2 = Row["SOGROUP2"].code,
                    Group3 = (string)Row["SOGROUP3"].value,
                    NumberProperty1 = (decimal)Row["SONUMGROUP1"].value,
                    NumberProperty2 = (decimal)Row["SONUMGROUP2"].value,
                    EndDate = (DateTime)Row["DUEDATE"].value,
                    ResponsiblePerson = Row["RPERSON"].code
                };
                Field RowIDField = Row["ROWID"];
                // Stored as an SS operation with -1 for both link arguments; the returned id
                // becomes the row's ROWID, which the base operations and due-date revisions then
                // read.
                int RowID = await dbService.SCMRepository.StoreOrderOpAsync(orderBO, (DateTime)Fields["DATE"].value, "SS", this.ISN,
                                    "REQ", "D", Row["SOUNITCODE"].code
                                    , (decimal)Row["COUNT"].value, (decimal)Row["PRICE"].value, -1, -1);
                RowIDField.value = RowID;
            }
        }

        public async Task UpdateSOBaseDocState(short approverSUID, HashSet<int> OrderISNs, string Message, string MessageForLog)
        {
            // Each ISN is loaded as a plain Doc; an empty set makes this method do nothing.
            foreach (var OrderISN in OrderISNs)
            {
                Doc SOBase = new Doc(this.dbService);
                SOBase.LoadDoc(OrderISN);
                // Only documents of type PurchReq are updated; other types are loaded and skipped.
                if (SOBase.DocDef.DocType == "PurchReq")
                {
                    if (Message == "CheckMaterialToCmpl")
                    {
                        bool ISCMPLMT = await IsMaterialPartCompleted(OrderISN);
                        if (ISCMPLMT)
                        {
                            // A missing flag field is created from the PURCHREQ definition with
                            // false, so the assignment below and StoreSOBase can read it.
                            if (!SOBase.Fields.ContainsKey("ISCMPLMT"))
                            {
                                var field = DocDefinitionsCache.GetDocDef("PURCHREQ", dbService.Connection).FieldDefs["ISCMPLMT"];
                                Field Iscmplmt = new Field(field, false);
                                SOBase.Fields.Add("ISCMPLMT", Iscmplmt);
                            }
                            SOBase.Fields["ISCMPLMT"].value = true;
                            // State moves from 2 to 3 only when the other flag exists and is
                            // already true; in any other case the state is left as it is.
                            if (SOBase.Fields.ContainsKey("ISCMPLS") && SOBase.State == 2 && (bool)SOBase.Fields["ISCMPLS"].value) SOBase.State = 3;
                            // The log gets the state after any change. The material path passes
                            // MessageForLog unchanged, while the service path converts it with
                            // ToArmenianANSI.
                            await dbService.DocRepository.WriteToLog(SOBase.ISN, approverSUID, SOBase.State, MessageForLog, "FROM MOBILE", "M", -1, -1);
                        }
                    }
                    else if (Message == "CheckServiceToCmpl")
                    {
                        bool ISCMPLS = await IsServicePartCompleted(OrderISN);
                        if (ISCMPLS)
                        {
                            if (!SOBase.Fields.ContainsKey("ISCMPLS"))
                            {
                                var field = DocDefinitionsCache.GetDocDef("PURCHREQ", dbService.Connection).FieldDefs["ISCMPLS"];
                                Field Iscmpls = new Field(field, false);
                                SOBase.Fields.Add("ISCMPLS", Iscmpls);
                            }
                            SOBase.Fields["ISCMPLS"].value = true;
                            if (SOBase.Fields.ContainsKey("ISCMPLMT") && SOBase.State == 2 && (bool)SOBase.Fields["ISCMPLMT"].value) SOBase.State = 3;
                            await dbService.DocRepository.WriteToLog(SOBase.ISN, approverSUID, SOBase.State, MessageForLog.ToArmenianANSI(), "FROM MOBILE", "M", -1, -1);
                        }
                    }
                    // StoreSOBase runs for every PurchReq document, even when the completion check
                    // returned false, and it reads both ISCMPLMT and ISCMPLS from its fields.
                    await StoreSOBase(SOBase);
                }
            }
        }

        private async Task<bool> IsServicePartCompleted(int ISN)
        {
            using (SqlCommand cmd = dbService.Connection.CreateCommand())
            {
                // Nets PR quantities per object code, name and price, with D adding and other
                // values subtracting. For example, D 5 and C 3 give 2, which is positive, so the
                // method returns false; with no rows it returns true.
                cmd.CommandText = @"
                    select sum(case h.fDBCR
                                    when 'D' then h.fQUANTITY
                                    else         -h.fQUANTITY
                               end) as fQUANTITY
                    from ORDERHI h
                        join ORDERHIID id on h.fROWID = id.fROWID
                    where h.fTYPE = 'PR' 
                        and id.fORDERISN = @ISN
                    group by id.fOBJECTCODE
                           , id.fOBJECTNAME
                           , id.fPRICE";
                cmd.Parameters.AddWithValue("@ISN", ISN);
                using (SqlDataReader reader = await cmd.ExecuteReaderAsync())
                {
                    while (await reader.ReadAsync())
                    {
                        if (reader.GetDecimal(reader.GetOrdinal("fQUANTITY")) > 0) return false;
                    }
                }
            }
            return true;
        }
        private async Task<bool> IsMaterialPartCompleted(int ISN)
        {
            using (SqlCommand cmd = dbService.Connection.CreateCommand())
            {
                // Returns false as soon as any PR rest row of the order has a positive quantity;
                // when there are no rows, or all are zero or negative, it returns true.
                cmd.CommandText = @"
                    select r.fQUANTITY
                    from ORDERREST r
                        join ORDERROWID i on r.fROWID = i.fROWID
                                         and r.fTYPE = 'PR'
                                         and i.fORDERISN = @ISN";
                cmd.Parameters.AddWithValue("@ISN", ISN);
                using (SqlDataReader reader = await cmd.ExecuteReaderAsync())
                {
                    while (await reader.ReadAsync())
                    {
                        if (reader.GetDecimal(reader.GetOrdinal("fQUANTITY")) > 0) return false;
                    }
                }
            }
            return true;
        }

        private async Task StoreSOBase(Doc SOBase)
        {
            using (SqlCommand cmd = dbService.Connection.CreateCommand())
            {
                // State and both completion flags are written in one statement; the flags are
                // stored in the body as "1" or "0".
                cmd.CommandText = @"
                    update DOCS
                        set fSTATE = @State,
                            fBODY = dbo.asf_UpdateRekvValue(dbo.asf_UpdateRekvValue(fBODY, 'ISCMPLMT', @IsCmplMT), 'ISCMPLS', @IsCmplS)
                        where fISN = @ISN";
                cmd.Parameters.AddWithValue("@State", SOBase.State);
                cmd.Parameters.AddWithValue("@IsCmplMT", (bool)SOBase.Fields["ISCMPLMT"].value ? "1" : "0");
                cmd.Parameters.AddWithValue("@IsCmplS", (bool)SOBase.Fields["ISCMPLS"].value ? "1" : "0");
                cmd.Parameters.AddWithValue("@ISN", SOBase.ISN);
                await cmd.ExecuteNonQueryAsync();
            }

            FolderElement PurSpec = await dbService.FolderRepository.FolderElPropAsync("SOBase", (string)SOBase.Fields["DOCNUM"].value);
            string UpdatedSpec = PurSpec.Spec;
            // Length-1 positions 2, 46 and 47 of the SOBase spec receive "1" for state 3
            // (otherwise "0") and the two completion flags.
            UpdatedSpec = UpdatedSpec.Stuff(2, 1, (SOBase.State == 3 ? "1" : "0"));
            UpdatedSpec = UpdatedSpec.Stuff(46, 1, (bool)SOBase.Fields["ISCMPLMT"].value ? "1" : "0");
            UpdatedSpec = UpdatedSpec.Stuff(47, 1, (bool)SOBase.Fields["ISCMPLS"].value ? "1" : "0");
            using (SqlCommand cmd = dbService.Connection.CreateCommand())
            {
                cmd.CommandText = @"
                    update FOLDERS
                        set fSPEC = @Spec
                    where fFOLDERID = 'SOBase'
                      and fISN = @ISN";
                cmd.Parameters.AddWithValue("@Spec", UpdatedSpec);
                cmd.Parameters.AddWithValue("@ISN", SOBase.ISN);
                await cmd.ExecuteNonQueryAsync();
            }

            FolderElement SOOrderSpec = await dbService.FolderRepository.FolderElPropAsync("PurchReq", (string)SOBase.Fields["DOCNUM"].value);
            string UpdatedSOOrderSpec = SOOrderSpec.Spec;
            // This spec is read from the PurchReq folder element with the same DOCNUM. Positions
            // 0, 31 and 32 are set, and the result is written to the FOLDERS row selected by
            // 'SOBase' and this document's ISN.
            UpdatedSOOrderSpec = UpdatedSOOrderSpec.Stuff(0, 1, (SOBase.State == 3 ? "1" : "0"));
            UpdatedSOOrderSpec = UpdatedSOOrderSpec.Stuff(31, 1, (bool)SOBase.Fields["ISCMPLMT"].value ? "1" : "0");
            UpdatedSOOrderSpec = UpdatedSOOrderSpec.Stuff(32, 1, (bool)SOBase.Fields["ISCMPLS"].value ? "1" : "0");
            using (SqlCommand cmd = dbService.Connection.CreateCommand())
            {
                cmd.CommandText = @"
                    update FOLDERS
                        set fSPEC = @Spec
                    where fFOLDERID = 'SOBase'
                      and fISN = @ISN";
                cmd.Parameters.AddWithValue("@Spec", UpdatedSOOrderSpec);
                cmd.Parameters.AddWithValue("@ISN", SOBase.ISN);
                await cmd.ExecuteNonQueryAsync();
            }
        }
    }
}
