/*
 * Loads a purchase requisition's header and its material or service lines in the request's
 * language. Both methods build SQL whose name columns depend on DBService.RequestCulture():
 * Armenian selects the fNAME/fCOM columns, and any other culture selects the fE-prefixed ones.
 * Dapper maps the aliased columns onto PurchReqInfo or ProductInfo by name. Trailing spaces are
 * then trimmed, and culture-specific text is converted with the Armenian or Russian converter
 * matching the column read. Comments, codes, units and descriptions always use ToArmenianUnicode.
 */
using QuataVik.Enterpise.Service.Entities.Enums;
using QuataVik.Enterpise.Service.Model;
using QuataVik.Enterpise.Service.Utils;
using Dapper;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service.DAL
{
    public class PurchReqRepository
    {
        /// <summary>
        /// Provides the connection and the request culture that both methods consult.
        /// </summary>
        private readonly DBService DBService;

        public PurchReqRepository(DBService dBService)
        {
            DBService = dBService;
        }

        public async Task<PurchReqInfo> GetPurchReqInfo(int DocISN)
        {
            // Most header fields come from the document body via asf_RekvValue by key (REQPERS,
            // CUR, DIVISION and so on) and are joined to lookup tables. The requester, currency,
            // PurchReq folder entry, approval status and division are inner joins, so a document
            // missing any of them yields no row. Budget, budget item, priority and expense center
            // are left joins that fall back to '' through isnull. Currency is characters 2 to 4 of
            // the currency folder's fSPEC, the status code is character 31 of the PurchReq fSPEC,
            // and an empty DUEDATE becomes null.
            string sql = "select isnull(" +
                (DBService.RequestCulture() == Language.Armenian ? "div.fNAME" : "div.fENAME") + ", '') as Division \n" +
                "     , isnull(" + (DBService.RequestCulture() == Language.Armenian ? "tb.fNAME" : "tb.fENAME") + ", '') as Budget\n" +
                "     , isnull(" + (DBService.RequestCulture() == Language.Armenian ? "tbi.fNAME" : "tbi.fENAME") + ", '') as BudgetItem\n" +
                "	 , isnull(" + (DBService.RequestCulture() == Language.Armenian ? "fe.fCOM" : "fe.fECOM") + ", '') as Requester\n" +
                "     , isnull(" + (DBService.RequestCulture() == Language.Armenian ? "e.fNAME" : "e.fENAME") + ", '') as RequesterName \n" +
                "     , substring(fCur.fSPEC, 2, 3) as Currency \n" +
                "     , case dbo.asf_RekvValue(fBODY, 'DUEDATE') \n" +
                "       when '' then null \n" +
                "       else cast(dbo.asf_RekvValue(fBODY, 'DUEDATE') as datetime) \n" +
                "       end as DueDate\n" +
                "	 , isnull(" + (DBService.RequestCulture() == Language.Armenian ? "tp.fNAME" : "tp.fENAME") + ", '') as [Priority]\n" +
                "     , isnull(" + (DBService.RequestCulture() == Language.Armenian ? "ts.fNAME" : "ts.fENAME") + ", '') as ApprovalStatus \n" +
                "     , dbo.asf_RekvValue(fBODY, 'COMMENT') as Comment \n" +
                "from DOCS d \n" +
                "    join VFORNEWEMP e on dbo.asf_RekvValue(d.fBODY, 'REQPERS') = e.fTABLENUMBER \n" +
                "    join FOLDERS fCur on fCur.fFOLDERID = 'Currency' and fCur.fKEY = dbo.asf_RekvValue(d.fBODY, 'CUR') \n" +
                "    join FOLDERS f on f.fFOLDERID = 'PurchReq' and f.fISN = d.fISN \n" +
                "    join TREES ts on ts.fTREEID = 'DocAppSt' and ts.fCODE = substring(f.fSPEC, 31, 1)\n" +
                "	join TREES div on (div.fTREEID = 'Division' and dbo.asf_RekvValue(fBODY, 'DIVISION') = div.fCODE)\n" +
                "    left join TREES tb on tb.fTREEID = 'Budget' and tb.fCODE = dbo.asf_RekvValue(fBODY, 'BUDGET')\n" +
                "    left join TREES tbi on tbi.fTREEID = 'BItem' and tbi.fCODE = dbo.asf_RekvValue(fBODY, 'BITEM')\n" +
                "	left join TREES tp on tp.fTREEID = 'Priority' and tp.fCODE = dbo.asf_RekvValue(fBODY, 'PRIORITY')\n" +
                "	left join FOLDERS fe on fe.fFOLDERID = 'MTDepart' and fe.fKEY = dbo.asf_RekvValue(fBODY, 'EXPCENTER')\n" +
                "where d.fISN = @ISN and d.fNAME = 'PurchReq'";
            // QuerySingleOrDefaultAsync returns null for no row and throws for more than one; the
            // property accesses below assume exactly one row was found.
            var result = await DBService.Connection.QuerySingleOrDefaultAsync<PurchReqInfo>(sql, new { ISN = DocISN });
            // Names read from the Armenian columns get Armenian conversion and those from the fE
            // columns get Russian conversion, so this converter choice must change together with
            // the column choice above.
            if (DBService.RequestCulture() == Language.Armenian)
            {
                result.Division = result.Division.TrimEnd().ToArmenianUnicode();
                result.Budget = result.Budget.TrimEnd().ToArmenianUnicode();
                result.BudgetItem = result.BudgetItem.TrimEnd().ToArmenianUnicode();
                result.Requester = result.Requester.TrimEnd().ToArmenianUnicode();
                result.RequesterName = result.RequesterName.TrimEnd().ToArmenianUnicode();
                result.Priority = result.Priority.TrimEnd().ToArmenianUnicode();
                result.ApprovalStatus = result.ApprovalStatus.TrimEnd().ToArmenianUnicode();
            }
            else
            {
                result.Division = result.Division.TrimEnd().ToRussianUnicode();
                result.Budget = result.Budget.TrimEnd().ToRussianUnicode();
                result.BudgetItem = result.BudgetItem.TrimEnd().ToRussianUnicode();
                result.Requester = result.Requester.TrimEnd().ToRussianUnicode();
                result.RequesterName = result.RequesterName.TrimEnd().ToRussianUnicode();
                result.Priority = result.Priority.TrimEnd().ToRussianUnicode();
                result.ApprovalStatus = result.ApprovalStatus.TrimEnd().ToRussianUnicode();
            }
            // The comment comes straight from the document body for every culture, so it always
            // gets Armenian conversion.
            result.Comment = result.Comment.TrimEnd().ToArmenianUnicode();
            return result;
        }

        public async Task<List<ProductInfo>> GetPurReqProductListAsync(int DocISN, ProductType productType)
        {
            string Sql;
            // Materials and services sit in different grids of the same document, MTLIST and
            // SRVLIST, and take their names from MATERIALS or from the Services folder.
            if (productType == ProductType.Material)
            {
                // Each DOCSG record is one grid cell keyed by fISN, fGRID, fROW and fCOL. g1 picks
                // each row's CODE cell, and the other aliases join cells of the same document,
                // grid and row, turning cells into columns. MEASURE and QUANTITY are inner joins,
                // so a line lacking either is dropped. PRICE and SUM default to 0 and DESCR to ''.
                Sql = "\n                    select g1.fVALUE as Code\n                         , " + (DBService.RequestCulture() == Language.Armenian ? "m.fNAME" : "m.fENAME") + " as Name\n                         , g2.fVALUE as Unit\n                         , cast(g3.fVALUE as money) as Quantity\n" +
                    "\t\t , cast(isnull(g4.fVALUE,0) as money) as Price\n" +
                    "                         , cast(isnull(g6.fVALUE,0) as money) as Sum\n" +
                    "                         , isnull(g5.fVALUE, '') as Descr\n" +
                    "                    from DOCSG g1\n" +
                    "                        join DOCSG g2 on g1.fISN = g2.fISN and g1.fGRID = g2.fGRID and g1.fROW = g2.fROW and g2.fCOL = 'MEASURE'\n" +
                    "                        join DOCSG g3 on g1.fISN = g3.fISN and g1.fGRID = g3.fGRID and g1.fROW = g3.fROW and g3.fCOL = 'QUANTITY'\n" +
                    "\t\t\tleft join DOCSG g4 on g1.fISN = g4.fISN and g1.fGRID = g4.fGRID and g1.fROW = g4.fROW and g4.fCOL = 'PRICE'\n" +
                    "\t\t\tleft join DOCSG g5 on g1.fISN = g5.fISN and g1.fGRID = g5.fGRID and g1.fROW = g5.fROW and g5.fCOL = 'DESCR'\n" +
                    "                        left join MATERIALS m on g1.fVALUE = m.fCODE\n" +
                    "                        left join DOCSG g6 on g1.fISN = g6.fISN and g1.fGRID = g6.fGRID and g1.fROW = g6.fROW and g6.fCOL = 'SUM'\n" +
                    "                    where g1.fISN = @ISN and g1.fCOL = 'CODE' and g1.fGRID = 'MTLIST'";
            }
            else
            {
                // This uses the same cell-joining scheme as for materials, but services have no
                // DESCR cell, so Descr is always '', and the SUM cell is alias g5.
                Sql = "\n                    select g1.fVALUE as Code\n                         , " + (DBService.RequestCulture() == Language.Armenian ? "n.fCOM" : "n.fECOM") + "  as Name\n                         , g2.fVALUE as Unit\n                         , cast(g3.fVALUE as money) as Quantity\n                         , cast(isnull(g4.fVALUE,0) as money) as Price\n                         , cast(isnull(g5.fVALUE,0) as money) as Sum\n                         , '' as Descr                    from DOCSG g1\n                        join DOCSG g2 on g1.fISN = g2.fISN and g1.fGRID = g2.fGRID and g1.fROW = g2.fROW and g2.fCOL = 'MEASURE'\n                        join DOCSG g3 on g1.fISN = g3.fISN and g1.fGRID = g3.fGRID and g1.fROW = g3.fROW and g3.fCOL = 'QUANTITY'\n                        left join DOCSG g4 on g1.fISN = g4.fISN and g1.fGRID = g4.fGRID and g1.fROW = g4.fROW and g4.fCOL = 'PRICE'\n                        left join FOLDERS n on n.fFOLDERID = 'Services' and g1.fVALUE = n.fKEY\n                        left join DOCSG g5 on g1.fISN = g5.fISN and g1.fGRID = g5.fGRID and g1.fROW = g5.fROW and g5.fCOL = 'SUM'\n                    where g1.fISN = @ISN and g1.fCOL = 'CODE' and g1.fGRID = 'SRVLIST'";
            }

            // The name ISN matches @ISN in both statements.
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("ISN", DocISN);
            // AsList gives an indexable list, so each line can be rewritten in place below.
            var result = (await DBService.Connection.QueryAsync<ProductInfo>(Sql, parameters)).AsList();
            for (int i = 0; i < result.Count; i++)
            {
                // Name follows the culture-dependent column, so its converter switches with it;
                // code, unit and description always use Armenian conversion.
                if (DBService.RequestCulture() == Language.Armenian)
                {
                    result[i].Name = result[i].Name.TrimEnd().ToArmenianUnicode();
                }
                else
                {
                    result[i].Name = result[i].Name.TrimEnd().ToRussianUnicode();
                }
                result[i].Code = result[i].Code.TrimEnd().ToArmenianUnicode();
                result[i].Unit = result[i].Unit.TrimEnd().ToArmenianUnicode();
                result[i].Descr = result[i].Descr.TrimEnd().ToArmenianUnicode();
            }
            return result;
        }
    }
}
