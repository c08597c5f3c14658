/*
 * Reads a tax-account document's detail rows from RECTAXACCDETAILS into a named grid and writes
 * its APPRSTATUS value back to storage. Each detail row is joined either to MATERIALS or to the
 * 'Services' folder rows, depending on its item type, and the language of the request picks which
 * name and measure columns are returned. Only the columns the caller asks for are copied into the
 * grid, each at the position the caller gives. The status is written both into the document body
 * in DOCS and into one character of the FOLDERS spec string for the same ISN.
 */
using QuataVik.Enterpise.Service.Core.Base;
using QuataVik.Enterpise.Service.Entities.Enums;
using QuataVik.Enterpise.Service.Utils;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service.Core.Docs
{
    public class RecTaxAc : Doc
    {
        /// <summary>
        /// This is the 1-based start position in fSPEC used by UpdateFolder. STUFF replaces one
        /// character there, so with fSPEC 'ABCD', position 2 and status 'X', the result is 'AXCD'.
        /// </summary>
        const int PosRTAApprStatus = 234;
        /// <summary>
        /// This value is interpolated as a literal into the UpdateFolder SQL. It is not passed as a
        /// parameter.
        /// </summary>
        const string FolderId = "RecTaxAc";

        public RecTaxAc(SQLServerDBService dbService) : base(dbService) { }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public override object LoadDoc(int isn, bool forApproval = false)
        {
            // The base result is cast back to this type, so the cast throws if the base call
            // returns anything other than a RecTaxAc.
            return (RecTaxAc)base.LoadDoc(isn, forApproval);
        }

        protected override void LoadGrid(string GridName, System.Collections.Generic.Dictionary<string, int> ReqColumnsWithOrder)
        {
            var cmd = dbService.Connection.CreateCommand();
            // {0} and {2} pick the Armenian or the other-language name and unit columns from
            // MATERIALS. {1} is fCOM in both branches. {3} is 6, so a service's measure is the
            // first six characters of its fSPEC. Item types '1', '3' and '4' draw from MATERIALS,
            // type '2' draws from services, and any other type gets ''. Each join repeats the type
            // test, so a row never matches both tables. ISNULL keeps fDIRECTNAME and
            // fDIRECTMEASURE from being NULL. ORDER BY fROWNUM fixes the order of the grid rows.
            cmd.CommandText = string.Format(@"
                select tad.fITEMTYPE, tad.fSTORAGE, tad.fCODE, tad.fUNITCODE
		              , (case 
		                     when tad.fITEMTYPE in ('1', '3', '4') then isnull(m.{0}, '')
		                     when tad.fITEMTYPE = '2' then isnull(s.{1}, '')
		                     else ''
		                end) As fDIRECTNAME
		              , (case 
		                     when tad.fITEMTYPE in ('1', '3', '4') then isnull({2}, '')
		                     when tad.fITEMTYPE = '2' then isnull(left(s.fSPEC, {3}), '')
		                     else ''
		                end) As fDIRECTMEASURE
		             , tad.fNAME, tad.fMEASURE, tad.fQUANTITY
		             , tad.fPRICE, tad.fSUM, tad.fEXCISEPER, tad.fEXCISESUM
		             , tad.fVATPER, tad.fVATSUM, tad.fTOTALSUM, tad.fUNITCOEF 
		        from RECTAXACCDETAILS tad
		           left join MATERIALS m on (m.fCODE = tad.fCODE and tad.fITEMTYPE in ('1', '3', '4'))
		           left join FOLDERS s on (s.fFOLDERID = 'Services' and s.fKEY = tad.fCODE and tad.fITEMTYPE = '2')
		        where tad.fISN = @DocISN
		        order by tad.fROWNUM",
                dbService.RequestCulture() == Language.Armenian ? "fNAME" : "fENAME",
                dbService.RequestCulture() == Language.Armenian ? "fCOM" : "fCOM",
                dbService.RequestCulture() == Language.Armenian ? "m.fQNTUNITBRIEF" : "m.fQNTUNITEBRIEF", 6);

            cmd.Parameters.AddWithValue("@DocISN", this.ISN);

            using var reader = cmd.ExecuteReader();
            // When the document has no detail rows, no grid is built and nothing is added to Grids
            // under GridName.
            if (reader.HasRows)
            {
                var def = DocDef.GetGridDefinition(GridName);
                var grid = new Grid(def);

                while (reader.Read())
                {
                    // AddRow comes before the AddCol calls that hold this record's cells.
                    grid.AddRow();

                    // Keys are upper-cased to match the requested map, whose keys are upper-case
                    // as in ColumnsWithOrder. A column absent from the map is skipped, and colPos
                    // gives its position. GetString throws on NULL, and only fDIRECTNAME and
                    // fDIRECTMEASURE are guarded by ISNULL in the query.
                    if (ReqColumnsWithOrder.TryGetValue("ItemType".ToUpper(), out int colPos))
                        grid.AddCol("ItemType".ToUpper(), reader.GetString(reader.GetOrdinal("fITEMTYPE")).ToArmenianUnicode(), colPos);

                    if (ReqColumnsWithOrder.TryGetValue("PrStorage".ToUpper(), out colPos))
                        grid.AddCol("PrStorage".ToUpper(), reader.GetString(reader.GetOrdinal("fSTORAGE")).ToArmenianUnicode(), colPos);

                    if (ReqColumnsWithOrder.TryGetValue("Code".ToUpper(), out colPos))
                        grid.AddCol("Code".ToUpper(), reader.GetString(reader.GetOrdinal("fCODE")).ToArmenianUnicode(), colPos);

                    if (ReqColumnsWithOrder.TryGetValue("DirectName".ToUpper(), out colPos))
                        grid.AddCol("DirectName".ToUpper(), reader.GetString(reader.GetOrdinal("fDIRECTNAME")).ToArmenianUnicode(), colPos);

                    if (ReqColumnsWithOrder.TryGetValue("DirectMeasure".ToUpper(), out colPos))
                        grid.AddCol("DirectMeasure".ToUpper(), reader.GetString(reader.GetOrdinal("fDIRECTMEASURE")).ToArmenianUnicode(), colPos);

                    if (ReqColumnsWithOrder.TryGetValue("MtUnitCode".ToUpper(), out colPos))
                        grid.AddCol("MtUnitCode".ToUpper(), reader.GetString(reader.GetOrdinal("fUNITCODE")).ToArmenianUnicode(), colPos);

                    if (ReqColumnsWithOrder.TryGetValue("PrName".ToUpper(), out colPos))
                        grid.AddCol("PrName".ToUpper(), reader.GetString(reader.GetOrdinal("fNAME")).ToArmenianUnicode(), colPos);

                    if (ReqColumnsWithOrder.TryGetValue("PrMeasure".ToUpper(), out colPos))
                        grid.AddCol("PrMeasure".ToUpper(), reader.GetString(reader.GetOrdinal("fMEASURE")).ToArmenianUnicode(), colPos);

                    // Numeric columns are read as decimal and skip the Unicode conversion applied
                    // to text columns. GetDecimal needs a SQL decimal or numeric column and throws
                    // on NULL.
                    if (ReqColumnsWithOrder.TryGetValue("PrCount".ToUpper(), out colPos))
                        grid.AddCol("PrCount".ToUpper(), reader.GetDecimal(reader.GetOrdinal("fQUANTITY")), colPos);

                    if (ReqColumnsWithOrder.TryGetValue("PrPrice".ToUpper(), out colPos))
                        grid.AddCol("PrPrice".ToUpper(), reader.GetDecimal(reader.GetOrdinal("fPRICE")), colPos);

                    if (ReqColumnsWithOrder.TryGetValue("PrSumma".ToUpper(), out colPos))
                        grid.AddCol("PrSumma".ToUpper(), reader.GetDecimal(reader.GetOrdinal("fSUM")), colPos);

                    if (ReqColumnsWithOrder.TryGetValue("UnitCoef".ToUpper(), out colPos))
                        grid.AddCol("UnitCoef".ToUpper(), reader.GetDecimal(reader.GetOrdinal("fUNITCOEF")), colPos);

                    if (ReqColumnsWithOrder.TryGetValue("ExcisePer".ToUpper(), out colPos))
                        grid.AddCol("ExcisePer".ToUpper(), reader.GetDecimal(reader.GetOrdinal("fEXCISEPER")), colPos);

                    if (ReqColumnsWithOrder.TryGetValue("PrExcise".ToUpper(), out colPos))
                        grid.AddCol("PrExcise".ToUpper(), reader.GetDecimal(reader.GetOrdinal("fEXCISESUM")), colPos);

                    if (ReqColumnsWithOrder.TryGetValue("VATPer".ToUpper(), out colPos))
                        grid.AddCol("VATPer".ToUpper(), reader.GetDecimal(reader.GetOrdinal("fVATPER")), colPos);

                    if (ReqColumnsWithOrder.TryGetValue("PrSumVAT".ToUpper(), out colPos))
                        grid.AddCol("PrSumVAT".ToUpper(), reader.GetDecimal(reader.GetOrdinal("fVATSUM")), colPos);

                    if (ReqColumnsWithOrder.TryGetValue("PrSumAll".ToUpper(), out colPos))
                        grid.AddCol("PrSumAll".ToUpper(), reader.GetDecimal(reader.GetOrdinal("fTOTALSUM")), colPos);
                }

                Grids.Add(GridName, grid);
            }
        }

        /// <summary>
        /// Header field keys mapped to their display order, from 1 to 13.
        /// </summary>
        protected override System.Collections.Generic.Dictionary<string, int> FieldsWithOrder()
        {
            return new System.Collections.Generic.Dictionary<string, int>()
            {
                { "SUBMISSIONDATE", 1 },
                { "SUPPDATE", 2 },
                { "TAXSERIA", 3 },
                { "TAXNUMBER", 4 },
                { "ADDITIONAL", 5 },
                { "SIGNINGDATE", 6 },
                { "SIGNINGTIME", 7 },
                { "SNAME", 8 },
                { "APPRINFOSENDER", 9 },
                { "APPRINFOSUM", 10 },
                { "APPRINFOSENDDATE", 11 },
                { "APPRINFOSENDCOMMENT", 12 },
                { "MEMO", 13 }
            };
        }

        /// <summary>
        /// GridName is not used, so every grid gets these same seven columns. The numbers are order
        /// positions and leave gaps between them. LoadGrid can fill more columns than these, but it
        /// fills only the keys present in the map it is given.
        /// </summary>
        protected override System.Collections.Generic.Dictionary<string, int> ColumnsWithOrder(string GridName)
        {
            return new System.Collections.Generic.Dictionary<string, int>()
            {
                { "PRNAME", 12 },
                { "PRSUMALL", 21 },
                { "PRCOUNT", 31 },
                { "PRMEASURE", 41 },
                { "PRPRICE", 51 },
                { "PRSUMVAT", 71 },
                { "PRSUMMA", 81 }
            };
        }

        /// <summary>
        /// The body is changed in the database by the SQL function asf_UpdateRekvValue, which is
        /// given the APPRSTATUS key and the new value. Fields must contain APPRSTATUS with a
        /// non-null value, or ToString throws before the command runs.
        /// </summary>
        protected async override Task UpdateDocBody()
        {
            using var cmd = dbService.Connection.CreateCommand();

            cmd.CommandText = @"
                    update DOCS
                    set fBODY = dbo.asf_UpdateRekvValue(fBODY, 'APPRSTATUS', @ApprStatus)
                    where fISN = @ISN";
            cmd.Parameters.AddWithValue("@ISN", ISN);
            cmd.Parameters.AddWithValue("@ApprStatus", Fields["APPRSTATUS"].value.ToString());
            await cmd.ExecuteNonQueryAsync();
        }
        /// <summary>
        /// UpdateFolder writes the same APPRSTATUS string into FOLDERS rows that have this ISN and
        /// the RecTaxAc folder id. In SQL Server, STUFF returns NULL when the start position is
        /// beyond the length of fSPEC. A status longer than one character is inserted in full,
        /// which shifts the characters after it.
        /// </summary>
        protected async override Task UpdateFolder()
        {
            using var cmd = dbService.Connection.CreateCommand();

            // {1} is an interpolated constant, so the SQL receives a literal 1 as the length to
            // replace.
            cmd.CommandText = $@"
                    update FOLDERS
                      set fSPEC = stuff(fSPEC, {PosRTAApprStatus}, {1}, @ApprStatus)
                    where fFOLDERID = '{FolderId}'
                    and fISN = @ISN";
            cmd.Parameters.AddWithValue("@ISN", ISN);
            cmd.Parameters.AddWithValue("@ApprStatus", Fields["APPRSTATUS"].value.ToString());
            await cmd.ExecuteNonQueryAsync();
        }
        protected async override Task Action(short approverSUID)
        {
        }
    }
}
