/*
 * Reads one IODemReq document header and its ORDERLIST grid rows, naming lookups in the language
 * that DBService.RequestCulture reports. Both methods choose between Armenian-language columns and
 * the fENAME/fECOM alternatives while composing SQL, query through Dapper on DBService.Connection,
 * and then trim and convert the text fields. Language-dependent names go through ToArmenianUnicode
 * or ToRussianUnicode, matching the same choice. The comment, grid code, unit and description
 * always go through ToArmenianUnicode.
 */
using QuataVik.Enterpise.Service.Model;
using QuataVik.Enterpise.Service.Utils;
using Dapper;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service.DAL
{
    public class IORequestRepository
    {
        private readonly DBService DBService;

        public IORequestRepository(DBService dBService)
        {
            this.DBService = dBService;
        }

        /// <summary>
        /// Header values come from the document body via asf_RekvValue and from TREES and FOLDERS
        /// lookups. Division, approval status and requester name come from inner joins, so a
        /// document missing any of them yields no row and the method returns null. Budget, budget
        /// item, priority and requester department come from left joins wrapped in isnull, so they
        /// arrive as ''.
        /// </summary>
        public async Task<IORequestInfo> GetIORequestInfo(int DocISN)
        {
            var armenian = DBService.RequestCulture() == Entities.Enums.Language.Armenian;
            var name = armenian ? "fNAME" : "fENAME";
            // Only column names picked from fixed literals are concatenated, and the document ISN
            // is passed as @ISN. An empty DUEDATE becomes NULL rather than being cast, because SQL
            // Server casts '' to its base datetime. The approval status code is the single
            // character at position 43 of the folder's fSPEC, looked up in DocAppSt.
            var sql = "select div." + name + " as Division "
                    + "\r\n     , isnull(tb." + name + ", '') as Budget "
                    + "\r\n     , isnull(tbi." + name + ", '') as BudgetItem "
                    + "\r\n     , isnull(" + (armenian ? "fe.fCOM" : "fe.fECOM") + ", '') as Requester "
                    + "\r\n     , isnull(" + (armenian ? "e.fNAME" : "e.fENAME") + ", '') as RequesterName "
                    + @"
     , case dbo.asf_RekvValue(fBODY, 'DUEDATE') 
         when '' then null 
          else cast(dbo.asf_RekvValue(fBODY, 'DUEDATE') as datetime) 
       end as DueDate "
                    + "\r\n     , isnull(" + (armenian ? "tp.fNAME" : "tp.fENAME") + ", '') as [Priority] "
                    + "\r\n     , isnull(" + (armenian ? "ts.fNAME" : "ts.fENAME") + ", '') as ApprovalStatus "
                    + @"
     , dbo.asf_RekvValue(fBODY, 'COMMENT') as Comment 
from DOCS d 
    join VFORNEWEMP e on dbo.asf_RekvValue(d.fBODY, 'REQPERS') = e.fTABLENUMBER 
    join FOLDERS f on f.fFOLDERID = 'IODemReq' and f.fISN = d.fISN 
    join TREES ts on ts.fTREEID = 'DocAppSt' and ts.fCODE = substring(f.fSPEC, 43, 1)
    join TREES div on (div.fTREEID = 'Division' and dbo.asf_RekvValue(fBODY, 'DIVISION') = div.fCODE)
    left join TREES tb on tb.fTREEID = 'Budget' and tb.fCODE = dbo.asf_RekvValue(fBODY, 'BUDGET') 
    left join TREES tbi on tbi.fTREEID = 'BItem' and tbi.fCODE = dbo.asf_RekvValue(fBODY, 'BITEM') 
    left join TREES tp on tp.fTREEID = 'Priority' and tp.fCODE = dbo.asf_RekvValue(fBODY, 'PRIORITY')
    left join FOLDERS fe on fe.fFOLDERID = 'MTDepart' and fe.fKEY = dbo.asf_RekvValue(fBODY, 'REQUESTER')
where d.fISN = @ISN and d.fNAME = 'IODemReq' 
";
            // QuerySingleOrDefaultAsync returns null when no row matches and throws when more than
            // one row matches.
            var info = await DBService.Connection.QuerySingleOrDefaultAsync<IORequestInfo>(sql, new { ISN = DocISN });
            if (info == null)
                return null;

            // Each text value is trimmed of trailing padding before conversion, and the conversion
            // follows the same language choice that picked the columns.
            if (armenian)
            {
                info.Division = info.Division.TrimEnd().ToArmenianUnicode();
                info.Budget = info.Budget.TrimEnd().ToArmenianUnicode();
                info.BudgetItem = info.BudgetItem.TrimEnd().ToArmenianUnicode();
                info.Requester = info.Requester.TrimEnd().ToArmenianUnicode();
                info.RequesterName = info.RequesterName.TrimEnd().ToArmenianUnicode();
                info.Priority = info.Priority.TrimEnd().ToArmenianUnicode();
                info.ApprovalStatus = info.ApprovalStatus.TrimEnd().ToArmenianUnicode();
            }
            else
            {
                info.Division = info.Division.TrimEnd().ToRussianUnicode();
                info.Budget = info.Budget.TrimEnd().ToRussianUnicode();
                info.BudgetItem = info.BudgetItem.TrimEnd().ToRussianUnicode();
                info.Requester = info.Requester.TrimEnd().ToRussianUnicode();
                info.RequesterName = info.RequesterName.TrimEnd().ToRussianUnicode();
                info.Priority = info.Priority.TrimEnd().ToRussianUnicode();
                info.ApprovalStatus = info.ApprovalStatus.TrimEnd().ToRussianUnicode();
            }
            // The comment is always converted with ToArmenianUnicode, whatever the request
            // language.
            info.Comment = info.Comment.TrimEnd().ToArmenianUnicode();
            return info;
        }

        /// <summary>
        /// Returns one product per ORDERLIST row that has CODE, MEASURE and QUANTITY cells, since
        /// those three are inner-joined. Missing COST or SUM becomes 0, a missing description
        /// becomes '', and the name comes from a left join to MATERIALS on the code.
        /// </summary>
        public async Task<List<ProductInfo>> GetIORequestOrderListAsync(int DocISN)
        {
            var armenian = DBService.RequestCulture() == Entities.Enums.Language.Armenian;
            var sql = @"
                 select g1.fVALUE as Code
                 	 , " + (armenian ? "m.fNAME" : "m.fENAME") + @" as Name
                 	 , g2.fVALUE as Unit
                 	 , cast(g3.fVALUE as money) as Quantity
                 	 , cast(isnull(g4.fVALUE,0) as money) as Price
                 	 , cast(isnull(g6.fVALUE,0) as money) as Sum
                 	 , isnull(g5.fVALUE, '') as Descr
                from DOCSG g1
                	join DOCSG g2 on g1.fISN = g2.fISN and g2.fGRID = 'ORDERLIST' and g1.fGRID = g2.fGRID and g1.fROW = g2.fROW and g2.fCOL = 'MEASURE'
                	join DOCSG g3 on g1.fISN = g3.fISN and g3.fGRID = 'ORDERLIST' and g1.fGRID = g3.fGRID and g1.fROW = g3.fROW and g3.fCOL = 'QUANTITY'
                	left join DOCSG g4 on g1.fISN = g4.fISN and g4.fGRID = 'ORDERLIST' and g1.fGRID = g4.fGRID and g1.fROW = g4.fROW and g4.fCOL = 'COST'
                	left join DOCSG g5 on g1.fISN = g5.fISN and g5.fGRID = 'ORDERLIST' and g1.fGRID = g5.fGRID and g1.fROW = g5.fROW and g5.fCOL = 'DESCR'
                	left join MATERIALS m on g1.fVALUE = m.fCODE
                	left join DOCSG g6 on g1.fISN = g6.fISN and g1.fGRID = g6.fGRID and g1.fROW = g6.fROW and g6.fCOL = 'SUM'
                where g1.fISN = @ISN and g1.fCOL = 'CODE' and g1.fGRID = 'ORDERLIST'";

            var parameters = new DynamicParameters();
            parameters.Add("ISN", DocISN);

            // Dapper's default buffered query returns a List, which is what makes this cast
            // succeed.
            var products = (List<ProductInfo>)await DBService.Connection.QueryAsync<ProductInfo>(sql, parameters);
            // Name follows the request language, while Code, Unit and Descr always go through
            // ToArmenianUnicode after their trailing padding is trimmed.
            for (int index = 0; index < products.Count; index++)
            {
                if (armenian)
                    products[index].Name = products[index].Name.TrimEnd().ToArmenianUnicode();
                else
                    products[index].Name = products[index].Name.TrimEnd().ToRussianUnicode();
                products[index].Code = products[index].Code.TrimEnd().ToArmenianUnicode();
                products[index].Unit = products[index].Unit.TrimEnd().ToArmenianUnicode();
                products[index].Descr = products[index].Descr.TrimEnd().ToArmenianUnicode();
            }
            return products;
        }
    }
}
