/*
 * Reads and writes supply-chain records through a shared DBService. Its Connection runs every
 * command, and its MaterialRepository and ParamRepository supply a material's units and a price
 * tolerance. Writes go through two stored procedures that hand back the new row id, plus a direct
 * insert into DUEDATEREVISION. Document loaders take header fields from DOCS through asf_RekvValue
 * and grid cells from DOCSG, one join per column, then map them with Dapper and deduplicate in
 * memory where one query returns several grids. Order-item lookups build a filtered query in
 * GetOneOrderItemAsync, which GetMostSimilarOrderItemAsync calls again and again with looser
 * filters until a row matches.
 */
using Dapper;
using QuataVik.Enterpise.Service.Documents;
using QuataVik.Enterpise.Service.Entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service.DAL
{
    /// <summary>
    /// Keeps no state besides the DBService reference, and every method sends its commands over
    /// DBService.Connection. No method here opens or closes that connection, so callers must have
    /// it ready and decide how calls share it.
    /// </summary>
    public class SCMRepository
    {
        private readonly DBService DBService;

        /// <summary>
        /// Stores the given service as it is, with no null check, so a null argument only fails
        /// when a method first reaches for Connection or a sibling repository.
        /// </summary>
        public SCMRepository(DBService dBService)
        {
            DBService = dBService;
        }

        /// <summary>
        /// Records one movement of a material against an order item. The operation's quantity and
        /// price are first converted from the operation's unit into the material's base unit. The
        /// accounting type sets four behaviour flags for the procedure, and the method returns the
        /// row id that aspe_StoreOrderOp reports. corRowId and trans2 default to -1 and spec to an
        /// empty string when the caller leaves them out.
        /// </summary>
        public async Task<int> StoreOrderOpAsync(OrderItem orderitem, DateTime date, string accounting, int baseISN, string op, string dbCr, string measureUnitOp, decimal quantityOp, decimal priceOp, int corRowId = -1, int trans2 = -1, string spec = "")
        {
            // The material is loaded first because its MeasurementUnitCode serves both as the
            // fallback unit and as the target of the conversion below.
            var mt = await DBService.MaterialRepository.LoadMaterialAsync(orderitem.MTISN);
            // A null or blank operation unit is read as "already in the base unit", so the
            // comparison below finds the units equal and no conversion or rounding happens.
            if (string.IsNullOrWhiteSpace(measureUnitOp))
                measureUnitOp = mt.MeasurementUnitCode;
            // An unknown accounting code throws ArgumentException at this point. That is after the
            // material read but before anything is written, so a bad code leaves no partial
            // record.
            GetAccountingProperties(accounting, out bool affectRest, out bool checkLimit, out bool checkWithReserve, out bool allowCreateId);
            Decimal newQuantityOp, newPriceOp;
            // Both codes are trimmed before an ordinal, case-sensitive comparison, so padded
            // values such as "KG " and "KG" count as the same unit, while "kg" and "KG" do not.
            if (!measureUnitOp.Trim().Equals(mt.MeasurementUnitCode.Trim()))
            {
                // The coefficient multiplies operation quantities into base quantities. For
                // example, 2 boxes at coefficient 12 give 24.000 base units, and a box price of 60
                // becomes 60 / 12 = 5.00 per base unit. Quantities are rounded to 3 decimals and
                // prices to 2, using Math.Round's default round-half-to-even.
                var coef = (await DBService.MaterialRepository.LoadMtUnitDescAsync(mt.Code, measureUnitOp)).Coefficient;
                newQuantityOp = Math.Round((quantityOp * coef), 3);
                newPriceOp = Math.Round((priceOp / coef), 2);
            }
            else
            {
                // When the units match, the values pass through untouched, so no rounding is
                // applied on this path.
                newQuantityOp = quantityOp;
                newPriceOp = priceOp;
            }

            var sp = "aspe_StoreOrderOp";
            var parameters = new DynamicParameters();
            // The four flags come straight from GetAccountingProperties and are not otherwise
            // settable by callers.
            parameters.Add("@AFFECTREST", affectRest, DbType.Boolean);
            parameters.Add("@CHECKLIMIT", checkLimit, DbType.Boolean);
            parameters.Add("@CHECKWITHRESERVE", checkWithReserve, DbType.Boolean);
            parameters.Add("@ALLOWCREATEID", allowCreateId, DbType.Boolean);
            parameters.Add("@DATE", date, DbType.DateTime);
            parameters.Add("@TYPE", accounting, DbType.String);
            parameters.Add("@BASE", baseISN, DbType.Int32);
            parameters.Add("@OP", op, DbType.String);
            parameters.Add("@DBCR", dbCr, DbType.String);
            // @QUANTITY carries the converted base quantity, while @QUANTITYOP keeps the caller's
            // original quantity next to its unit in @QNTUNITCODEOP. @PRICEOP, by contrast,
            // receives the converted price.
            parameters.Add("@QUANTITY", newQuantityOp, DbType.Decimal);
            parameters.Add("@QNTUNITCODEOP", measureUnitOp, DbType.String);
            parameters.Add("@QUANTITYOP", quantityOp, DbType.Decimal);
            parameters.Add("@PRICEOP", newPriceOp, DbType.Decimal);
            parameters.Add("@CORROWID", corRowId, DbType.Int32);
            parameters.Add("@TRANS2", trans2, DbType.Int32);
            // These fields identify the order item itself and come from the passed OrderItem, not
            // from the operation arguments.
            parameters.Add("@ORDERISN", orderitem.OrderISN, DbType.Int32);
            parameters.Add("@MTISN", orderitem.MTISN, DbType.Int32);
            parameters.Add("@PRICE", orderitem.Price, DbType.Decimal);
            // The item's own unit is used when it has one; otherwise the material's base unit is
            // stored as the item unit.
            parameters.Add("@QNTUNITCODE", string.IsNullOrWhiteSpace(orderitem.MeasurementUnit) ? mt.MeasurementUnitCode : orderitem.MeasurementUnit, DbType.String);
            parameters.Add("@GROUP1", orderitem.Group1, DbType.String);
            parameters.Add("@GROUP2", orderitem.Group2, DbType.String);
            parameters.Add("@GROUP3", orderitem.Group3, DbType.String);
            parameters.Add("@NUMBERPROPERTY1", orderitem.NumberProperty1, DbType.Decimal);
            parameters.Add("@NUMBERPROPERTY2", orderitem.NumberProperty2, DbType.Decimal);
            // Missing life and end dates are replaced by Constants.LastRemDate.
            // GetOneOrderItemAsync makes the same substitution for lifeDate, so items stored
            // without a date can later be found by a lookup that also passes none.
            parameters.Add("@LIFEDATE", orderitem.LifeDate.HasValue ? orderitem.LifeDate : Constants.LastRemDate, DbType.DateTime);
            parameters.Add("@OWN", orderitem.Own, DbType.Boolean);
            parameters.Add("@ENDDATE", orderitem.EndDate.HasValue ? orderitem.EndDate : Constants.LastRemDate, DbType.DateTime);
            parameters.Add("@SPEC", spec, DbType.String);
            parameters.Add("@RESPONSIBLEPERSON", orderitem.ResponsiblePerson, DbType.String);

            // Both outputs are declared without values so the procedure can fill them; only @ROWID
            // is read back.
            parameters.Add("@ROWID", dbType: DbType.Int32, direction: ParameterDirection.Output);
            parameters.Add("@ERRORCODE", dbType: DbType.Int32, direction: ParameterDirection.Output);

            await DBService.Connection.ExecuteAsync(sp, parameters, commandType: CommandType.StoredProcedure);

            // The returned id is whatever the procedure placed in @ROWID after running.
            return parameters.Get<Int32>("@ROWID");
        }

        public async Task<int> StoreOrderHIOpAsync(string accounting, DateTime date, int orderISN, int baseISN, string objectCode, string objectName, string currencyCode, decimal price, string quantityUnitBrief, string dbCr, string op, decimal quantity, decimal priceOp, decimal sumOp, int corRowId, int suid, string spec = "", DateTime? endDate = null, string responsiblePerson = "")
        {
            var sp = "aspe_StoreOrderHIOp";
            var parameters = new DynamicParameters();
            parameters.Add("@Type", accounting, DbType.String);
            parameters.Add("@Date", date, DbType.DateTime);
            parameters.Add("@OrderISN", orderISN, DbType.Int32);
            parameters.Add("@Base", baseISN, DbType.Int32);
            parameters.Add("@ObjectCode", objectCode, DbType.String);
            parameters.Add("@ObjectName", objectName, DbType.String);
            parameters.Add("@QntUnit", quantityUnitBrief, DbType.String);
            parameters.Add("@Price", price, DbType.Decimal);
            parameters.Add("@DbCr", dbCr, DbType.String);
            parameters.Add("@Op", op, DbType.String);
            parameters.Add("@Quantity", quantity, DbType.Decimal);
            parameters.Add("@PriceOP", priceOp, DbType.Decimal);
            // sumOp is passed independently of quantity and priceOp; the method does not check
            // that it equals their product.
            parameters.Add("@Sum", sumOp, DbType.Decimal);
            parameters.Add("@Cur", currencyCode, DbType.String);
            parameters.Add("@SUID", suid, DbType.Int32);
            // endDate may be null and is sent as such. No Constants.LastRemDate substitution
            // happens here, unlike the material path.
            parameters.Add("@EndDate", endDate, DbType.DateTime);
            parameters.Add("@ResponsiblePerson", responsiblePerson, DbType.String);
            parameters.Add("@CorRowId", corRowId, DbType.Int32);
            parameters.Add("@Spec", spec, DbType.String);

            // The tolerance argument to the procedure is fixed at 0 from this method, regardless
            // of the IGNSIZEOFPRICE parameter the lookup methods read.
            parameters.Add("@IgnSizeOfPrice", 0, DbType.Decimal);

            parameters.Add("@RowId", dbType: DbType.Int32, direction: ParameterDirection.Output);
            parameters.Add("@ErrorCode", dbType: DbType.Int32, direction: ParameterDirection.Output);

            var res = await DBService.Connection.ExecuteAsync(sp, parameters, commandType: CommandType.StoredProcedure);
            return parameters.Get<Int32>("@RowId");
        }

        /// <summary>
        /// Loads a purchase request with its material and service lines in one query and splits
        /// each result row into three objects. The header object from the first row is kept and
        /// lines with zero quantity are discarded. Duplicates caused by the join are then
        /// collapsed. Returns null when no document has the given ISN.
        /// </summary>
        public async Task<PurchaseRequest> LoadPurchaseRequestAsync(Int32 isn)
        {
            // Header fields are parsed out of the fBODY text by asf_RekvValue. An empty DUEDATE
            // becomes NULL instead of being cast. The MTLIST and SRVLIST grids are each anchored
            // on their own CODE cell and joined to the document independently, so every material
            // row pairs with every service row. Each other column is joined on the same document,
            // grid and row number as its CODE cell.
            var sql = @"select d.fISN as ISN 
     , d.fNAME as Name 
     , d.fSTATE as State 
     , d.fNEXTTRANS as NextTrans
     , d.fTS as TS 
     , d.fBODY as Body 
     , d.fCREATIONDATE as CreationDate 
     , d.fCREATORSUID as CreatorSUID
     , dbo.asf_RekvValue(fBODY, 'FILIAL') as Filial 
     , dbo.asf_RekvValue(fBODY, 'DIVISION') as Division 
     , cast(dbo.asf_RekvValue(fBODY, 'DATE') as datetime) as [Date] 
     , dbo.asf_RekvValue(fBODY, 'DOCNUM') as DocNum 
     , dbo.asf_RekvValue(fBODY, 'CUR') as Cur 
     , dbo.asf_RekvValue(fBODY, 'BUDGET') as Budget 
     , dbo.asf_RekvValue(fBODY, 'BITEM') as BItem 
     , dbo.asf_RekvValue(fBODY, 'EXPCENTER') as ExpCenter 
     , dbo.asf_RekvValue(fBODY, 'REQPERS') as ReqPers 
     , case dbo.asf_RekvValue(fBODY, 'DUEDATE') 
         when '' then null 
         else cast(dbo.asf_RekvValue(fBODY, 'DUEDATE') as datetime) 
       end as DueDate 
     , dbo.asf_RekvValue(fBODY, 'PRIORITY') as [Priority] 
     , dbo.asf_RekvValue(fBODY, 'COMMENT') as Comment 
     , cast(dbo.asf_RekvValue(fBODY, 'ISCMPLMT') as bit) as IsCmplMT 
     , cast(dbo.asf_RekvValue(fBODY, 'ISCMPLS') as bit) as IsCmplS 
     , dbo.asf_RekvValue(fBODY, 'APPRSTATUS') as ApprStatus 
     , cast(dbo.asf_RekvValue(fBODY, 'MTSUMALL') as money) as MTSumAll     , cast(dbo.asf_RekvValue(fBODY, 'SRVSUMALL') as money) as SrvSumAll 
	    , isnull(mg1.fVALUE, '') as Code 
     , isnull(mg2.fVALUE, '') as [Name] 
     , isnull(mg3.fVALUE, '') as Measure 
     , isnull(cast(mg4.fVALUE as decimal(10,3)), 0) as Quantity 
     , isnull(cast(mg5.fVALUE as money), 0) as Price 
     , isnull(cast(mg6.fVALUE as money), 0) as [Sum] 
     , isnull(mg7.fVALUE, '') as Descr 
     , cast(mg8.fVALUE as datetime) as DueDate 
     , isnull(sg1.fVALUE, '') as Code 
     , isnull(sg2.fVALUE, '') as [Name] 
     , isnull(sg3.fVALUE, '') as Measure 
     , isnull(cast(sg4.fVALUE as decimal(10,3)), 0) as Quantity 
     , isnull(cast(sg5.fVALUE as money), 0) as Price 
     , isnull(cast(sg6.fVALUE as money), 0) as [Sum] 
     , cast(sg7.fVALUE as datetime) as DueDate 
from DOCS d 
    left join DOCSG mg1 on mg1.fISN = d.fISN and mg1.fGRID = 'MTLIST' and mg1.fCOL = 'CODE' 
    left join DOCSG mg2 on mg1.fISN = mg2.fISN and mg1.fGRID = mg2.fGRID and mg1.fROW = mg2.fROW and mg2.fCOL = 'NAME' 
    left join DOCSG mg3 on mg1.fISN = mg3.fISN and mg1.fGRID = mg3.fGRID and mg1.fROW = mg3.fROW and mg3.fCOL = 'MEASURE' 
    left join DOCSG mg4 on mg1.fISN = mg4.fISN and mg1.fGRID = mg4.fGRID and mg1.fROW = mg4.fROW and mg4.fCOL = 'QUANTITY' 
    left join DOCSG mg5 on mg1.fISN = mg5.fISN and mg1.fGRID = mg5.fGRID and mg1.fROW = mg5.fROW and mg5.fCOL = 'PRICE' 
    left join DOCSG mg6 on mg1.fISN = mg6.fISN and mg1.fGRID = mg6.fGRID and mg1.fROW = mg6.fROW and mg6.fCOL = 'SUM' 
    left join DOCSG mg7 on mg1.fISN = mg7.fISN and mg1.fGRID = mg7.fGRID and mg1.fROW = mg7.fROW and mg7.fCOL = 'DESCR' 
    left join DOCSG mg8 on mg1.fISN = mg8.fISN and mg1.fGRID = mg8.fGRID and mg1.fROW = mg8.fROW and mg8.fCOL = 'DUEDATE' 
    left join DOCSG sg1 on sg1.fISN = d.fISN and sg1.fGRID = 'SRVLIST' and sg1.fCOL = 'CODE' 
    left join DOCSG sg2 on sg1.fISN = sg2.fISN and sg1.fGRID = sg2.fGRID and sg1.fROW = sg2.fROW and sg2.fCOL = 'NAME' 
    left join DOCSG sg3 on sg1.fISN = sg3.fISN and sg1.fGRID = sg3.fGRID and sg1.fROW = sg3.fROW and sg3.fCOL = 'MEASURE' 
    left join DOCSG sg4 on sg1.fISN = sg4.fISN and sg1.fGRID = sg4.fGRID and sg1.fROW = sg4.fROW and sg4.fCOL = 'QUANTITY' 
    left join DOCSG sg5 on sg1.fISN = sg5.fISN and sg1.fGRID = sg5.fGRID and sg1.fROW = sg5.fROW and sg5.fCOL = 'PRICE' 
    left join DOCSG sg6 on sg1.fISN = sg6.fISN and sg1.fGRID = sg6.fGRID and sg1.fROW = sg6.fROW and sg6.fCOL = 'SUM' 
    left join DOCSG sg7 on sg1.fISN = sg7.fISN and sg1.fGRID = sg7.fGRID and sg1.fROW = sg7.fROW and sg7.fCOL = 'DUEDATE' 
where d.fISN = @ISN";

            // Captured by the mapping lambda so that all rows feed one request object rather than
            // one per row.
            PurchaseRequest prch = null;

            var result = await DBService.Connection
                                             .QueryAsync<PurchaseRequest, PurchaseRequest.Material, PurchaseRequest.Service, PurchaseRequest>(
                                                 sql,
                                                 (purchReq, material, service) =>
                                                 {
                                                     // Every row repeats the same header, so only the
                                                     // first copy is kept and later copies are ignored.
                                                     if (prch == null)
                                                     {
                                                         prch = purchReq;
                                                     }

                                                     // The lists are created on the first row. A request
                                                     // whose grids are both empty still comes back with
                                                     // two empty lists, not nulls.
                                                     if (prch.MTList == null)
                                                     {
                                                         prch.MTList = new();
                                                     }

                                                     if (prch.SrvList == null)
                                                     {
                                                         prch.SrvList = new();
                                                     }

                                                     // A row with no grid entry gets Quantity 0 through
                                                     // isnull, and genuinely zero-quantity lines look the
                                                     // same. Both are dropped by this check.
                                                     if (material.Quantity != 0)
                                                     {
                                                         prch.MTList.Add(material);
                                                     }
                                                     if (service.Quantity != 0)
                                                     {
                                                         prch.SrvList.Add(service);
                                                     }

                                                     // The lambda's return values fill result, but the
                                                     // method only uses the captured prch.
                                                     return purchReq;
                                                 }, new { ISN = isn }, splitOn: "Code, Code");

            // No rows means the mapping never ran, so the ISN did not match a document.
            if (prch == null)
                return null;

            // The cross join repeats each material once per service row. With 2 materials and 3
            // services, MTList holds 6 entries, and grouping on Code plus Price brings it back to
            // 2. Two real lines sharing both Code and Price are also merged, keeping the first.
            prch.MTList = prch.MTList
                             .GroupBy(mt => new { mt.Code, mt.Price })
                             .Select(mt => mt.First())
                             .ToList();

            // Services are keyed on Code, Name and Price, so lines with the same code but a
            // different name stay separate.
            prch.SrvList = prch.SrvList
                             .GroupBy(srv => new { srv.Code, srv.Name, srv.Price })
                             .Select(srv => srv.First())
                             .ToList();

            return prch;
        }

        /// <summary>
        /// Loads an internal request and its ORDERLIST lines, keeping the first header and the
        /// lines with non-zero quantity. Lines sharing Code and Cost are then collapsed. Returns
        /// null when no document has the given ISN.
        /// </summary>
        public async Task<InternalRequest> LoadInternalRequestAsync(Int32 isn)
        {
            // Only one grid is joined, so rows multiply only when DOCSG holds more than one cell
            // for the same row and column. The line's money value comes from the COST column and
            // maps to Cost, not Price.
            var sql = @"select d.fISN as ISN 
     , d.fNAME as Name 
     , d.fSTATE as State 
     , d.fNEXTTRANS as NextTrans
     , d.fTS as TS 
     , d.fBODY as Body 
     , d.fCREATIONDATE as CreationDate 
     , d.fCREATORSUID as CreatorSUID
     , dbo.asf_RekvValue(fBODY, 'FILIAL') as Filial 
     , dbo.asf_RekvValue(fBODY, 'DIVISION') as Division 
     , cast(dbo.asf_RekvValue(fBODY, 'DATE') as datetime) as [Date] 
     , dbo.asf_RekvValue(fBODY, 'DOCNUM') as DocNum 
     , dbo.asf_RekvValue(fBODY, 'BUDGET') as Budget 
     , dbo.asf_RekvValue(fBODY, 'BITEM') as BItem 
     , dbo.asf_RekvValue(fBODY, 'REQUESTER') as Requester 
     , dbo.asf_RekvValue(fBODY, 'REQPERS') as ReqPers 
     , dbo.asf_RekvValue(fBODY, 'DAYTODUE') as DayToDue 
     , case dbo.asf_RekvValue(fBODY, 'DUEDATE') 
         when '' then null 
         else cast(dbo.asf_RekvValue(fBODY, 'DUEDATE') as datetime) 
       end as DueDate 
     , dbo.asf_RekvValue(fBODY, 'PRIORITY') as [Priority] 
     , dbo.asf_RekvValue(fBODY, 'COMMENT') as Comment 
     , dbo.asf_RekvValue(fBODY, 'APPRSTATUS') as ApprStatus 
     , dbo.asf_RekvValue(fBODY, 'CUR') as Cur 
	    , isnull(ordGr1.fVALUE, '') as Code 
     , isnull(ordGr2.fVALUE, '') as [Name] 
     , isnull(ordGr3.fVALUE, '') as Measure 
     , isnull(cast(ordGr4.fVALUE as decimal(10,3)), 0) as Quantity 
     , isnull(cast(ordGr5.fVALUE as money), 0) as Cost 
     , isnull(cast(ordGr6.fVALUE as money), 0) as [Sum] 
     , isnull(ordGr7.fVALUE, '') as Descr 
from DOCS d 
    left join DOCSG ordGr1 on ordGr1.fISN = d.fISN and ordGr1.fGRID = 'ORDERLIST' and ordGr1.fCOL = 'CODE' 
    left join DOCSG ordGr2 on ordGr1.fISN = ordGr2.fISN and ordGr1.fGRID = ordGr2.fGRID and ordGr1.fROW = ordGr2.fROW and ordGr2.fCOL = 'NAME' 
    left join DOCSG ordGr3 on ordGr1.fISN = ordGr3.fISN and ordGr1.fGRID = ordGr3.fGRID and ordGr1.fROW = ordGr3.fROW and ordGr3.fCOL = 'MEASURE' 
    left join DOCSG ordGr4 on ordGr1.fISN = ordGr4.fISN and ordGr1.fGRID = ordGr4.fGRID and ordGr1.fROW = ordGr4.fROW and ordGr4.fCOL = 'QUANTITY' 
    left join DOCSG ordGr5 on ordGr1.fISN = ordGr5.fISN and ordGr1.fGRID = ordGr5.fGRID and ordGr1.fROW = ordGr5.fROW and ordGr5.fCOL = 'COST' 
    left join DOCSG ordGr6 on ordGr1.fISN = ordGr6.fISN and ordGr1.fGRID = ordGr6.fGRID and ordGr1.fROW = ordGr6.fROW and ordGr6.fCOL = 'SUM' 
    left join DOCSG ordGr7 on ordGr1.fISN = ordGr7.fISN and ordGr1.fGRID = ordGr7.fGRID and ordGr1.fROW = ordGr7.fROW and ordGr7.fCOL = 'DESCR' 
where d.fISN = @ISN";

            InternalRequest iReq = null;

            var result = await DBService.Connection
                                        .QueryAsync<InternalRequest, InternalRequest.Order, InternalRequest>(
                                            sql,
                                            (IOReq, order) =>
                                            {
                                                // As in the purchase request, each row carries the
                                                // same header, so only the first instance is kept.
                                                if (iReq == null)
                                                {
                                                    iReq = IOReq;
                                                }

                                                if (iReq.OrderList == null)
                                                    iReq.OrderList = new();
                                                // Zero quantity covers both a document with no
                                                // ORDERLIST rows (isnull yields 0) and lines whose
                                                // quantity is actually zero; both are left out.
                                                if (order.Quantity != 0)
                                                {
                                                    iReq.OrderList.Add(order);
                                                }

                                                return IOReq;
                                            }
                                            , new { ISN = isn }, splitOn: "Code");

            if (iReq == null)
                return null;

            // Rows with equal Code and Cost collapse to the first one, so such lines cannot appear
            // twice in the result.
            iReq.OrderList = iReq.OrderList
                                   .GroupBy(ord => new { ord.Code, ord.Cost })
                                   .Select(ord => ord.First())
                                   .ToList();

            return iReq;
        }

        /// <summary>
        /// Loads a purchase order header and then its four grids, each by a separate query. A
        /// missing header returns null without touching the grids.
        /// </summary>
        public async Task<PurchaseOrder> LoadPurchaseOrderAsync(Int32 isn)
        {
            // Only header fields are read here; the grids come from the four loader methods below,
            // keyed by the same ISN.
            var sql = @"select d.fISN as ISN 
     , d.fNAME as Name 
     , d.fSTATE as State 
     , d.fNEXTTRANS as NextTrans
     , d.fTS as TS 
     , d.fBODY as Body 
     , d.fCREATIONDATE as CreationDate 
     , d.fCREATORSUID as CreatorSUID
     , dbo.asf_RekvValue(fBODY, 'FILIAL') as Filial 
     , dbo.asf_RekvValue(fBODY, 'DIVISION') as Division 
     , cast(dbo.asf_RekvValue(fBODY, 'DATE') as datetime) as [Date] 
     , dbo.asf_RekvValue(fBODY, 'DOCNUM') as DocNum 
     , dbo.asf_RekvValue(fBODY, 'SUPPLIER') as Supplier 
     , dbo.asf_RekvValue(fBODY, 'CUR') as CUR 
     , dbo.asf_RekvValue(fBODY, 'DOGOVOR') as Contract 
     , dbo.asf_RekvValue(fBODY, 'COMMENT') as Comment 
from DOCS d 
where d.fISN = @ISN";

            // The anonymous member isn binds to @ISN, and at most one row is expected for a
            // document ISN.
            var result = await DBService.Connection.QuerySingleOrDefaultAsync<PurchaseOrder>(sql, new { isn = isn });
            if (result == null)
                return result;

            // The grid queries are awaited one after another on the shared connection rather than
            // run together.
            result.OrderRows = await LoadPurchaseOrderOrderRowsGridAsync(isn);
            result.OrderGRows = await LoadPurchaseOrderOrderGRowsGridAsync(isn);

            result.Services = await LoadPurchaseOrderServicesGridAsync(isn);
            result.OrdSrvGRows = await LoadPurchaseOrderOrdSrvGRowsGridAsync(isn);

            return result;
        }

        /// <summary>
        /// Reads the ORDSRVGROWS grid of a document, one result per CODE cell, including the grid
        /// row number as RowNumber.
        /// </summary>
        public async Task<List<PurchaseOrder.Service>> LoadPurchaseOrderOrdSrvGRowsGridAsync(Int32 isn)
        {
            // Plain joins make COUNT, PRICE, SUM, QNTUNIT, DUEDATE and NAME mandatory: a row
            // missing any of them is left out entirely. SUMNDS and RPERSON are optional and
            // default to 0 and an empty string. COUNT is cast to money and returned as Quantity.
            var sql = @" select g.fVALUE as Code 
        , cast(g1.fVALUE as money) as Quantity 
	     , cast(g2.fVALUE as money) as Price 
	     , cast(g3.fVALUE as money) as [Sum] 
	     , g5.fVALUE as Unit 
	     , cast(g6.fVALUE as datetime) as DueDate 
	     , g7.fVALUE as [Name] 
	     , isnull(cast(g9.fVALUE as money), 0) as SumNDS 
	     , isnull(g11.fVALUE, '') as RPerson 
	     , g.fROW as RowNumber 
from DOCSG g 
    join DOCSG g1 on g1.fCOL = 'COUNT' and g1.fGRID = 'ORDSRVGROWS' and g1.fISN = g.fISN and g1.fROW = g.fROW 
    join DOCSG g2 on g2.fCOL = 'PRICE' and g2.fGRID = 'ORDSRVGROWS' and g2.fISN = g.fISN and g2.fROW = g.fROW 
    join DOCSG g3 on g3.fCOL = 'SUM' and g3.fGRID = 'ORDSRVGROWS' and g3.fISN = g.fISN and g3.fROW = g.fROW  
    join DOCSG g5 on g5.fCOL = 'QNTUNIT' and g5.fGRID = 'ORDSRVGROWS' and g5.fISN = g.fISN and g5.fROW = g.fROW 
    join DOCSG g6 on g6.fCOL = 'DUEDATE' and g6.fGRID = 'ORDSRVGROWS' and g6.fISN = g.fISN and g6.fROW = g.fROW 
    join DOCSG g7 on g7.fCOL = 'NAME' and g7.fGRID = 'ORDSRVGROWS' and g7.fISN = g.fISN and g7.fROW = g.fROW 
    left join DOCSG g9 on g9.fCOL = 'SUMNDS' and g9.fGRID = 'ORDSRVGROWS' and g9.fISN = g.fISN and g9.fROW = g.fROW 
    left join DOCSG g11 on g11.fCOL = 'RPERSON' and g11.fGRID = 'ORDSRVGROWS' and g11.fISN = g.fISN and g11.fROW = g.fROW 
 where g.fISN = @ISN and g.fGRID = 'ORDSRVGROWS' and g.fCOL = 'CODE'";

            var result = await DBService.Connection.QueryAsync<PurchaseOrder.Service>(sql, new { isn = isn });
            return result.ToList();
        }

        /// <summary>
        /// Reads the SERVICES grid. Its amount comes from CURSUM rather than SUM, and it returns
        /// OrdNum and InGrpRow but no row number. OrdNum, SUMNDS, INGRPROW and RPERSON are optional
        /// with empty or zero defaults, while the other six columns must exist or the row is
        /// dropped.
        /// </summary>
        private async Task<List<PurchaseOrder.Service>> LoadPurchaseOrderServicesGridAsync(Int32 isn)
        {
            var sql = @" select g.fVALUE as Code 
        , cast(g1.fVALUE as money) as Quantity 
	     , cast(g2.fVALUE as money) as Price 
	     , cast(g3.fVALUE as money) as [Sum] 
	     , g5.fVALUE as Unit 
	     , cast(g6.fVALUE as datetime) as DueDate 
	     , g7.fVALUE as Name 
	     , isnull(g8.fVALUE, '') as OrdNum 
	     , isnull(cast(g9.fVALUE as money), 0) as SumNDS 
	     , isnull(cast(g10.fVALUE as int), 0) as InGrpRow 
	     , isnull(g11.fVALUE, '') as RPerson 
from DOCSG g 
    join DOCSG g1 on g1.fCOL = 'COUNT' and g1.fGRID = 'SERVICES' and g1.fISN = g.fISN and g1.fROW = g.fROW 
    join DOCSG g2 on g2.fCOL = 'PRICE' and g2.fGRID = 'SERVICES' and g2.fISN = g.fISN and g2.fROW = g.fROW 
    join DOCSG g3 on g3.fCOL = 'CURSUM' and g3.fGRID = 'SERVICES' and g3.fISN = g.fISN and g3.fROW = g.fROW  
    join DOCSG g5 on g5.fCOL = 'QNTUNIT' and g5.fGRID = 'SERVICES' and g5.fISN = g.fISN and g5.fROW = g.fROW 
    join DOCSG g6 on g6.fCOL = 'DUEDATE' and g6.fGRID = 'SERVICES' and g6.fISN = g.fISN and g6.fROW = g.fROW 
    join DOCSG g7 on g7.fCOL = 'NAME' and g7.fGRID = 'SERVICES' and g7.fISN = g.fISN and g7.fROW = g.fROW 
    left join DOCSG g8 on g8.fCOL = 'ORDNUM' and g8.fGRID = 'SERVICES' and g8.fISN = g.fISN and g8.fROW = g.fROW 
    left join DOCSG g9 on g9.fCOL = 'SUMNDS' and g9.fGRID = 'SERVICES' and g9.fISN = g.fISN and g9.fROW = g.fROW 
    left join DOCSG g10 on g10.fCOL = 'INGRPROW' and g10.fGRID = 'SERVICES' and g10.fISN = g.fISN and g10.fROW = g.fROW 
    left join DOCSG g11 on g11.fCOL = 'RPERSON' and g11.fGRID = 'SERVICES' and g11.fISN = g.fISN and g11.fROW = g.fROW 
 where g.fISN = @ISN and g.fGRID = 'SERVICES' and g.fCOL = 'CODE'";

            var result = await DBService.Connection.QueryAsync<PurchaseOrder.Service>(sql, new { isn = isn });
            return result.ToList();
        }

        /// <summary>
        /// Reads the ORDGROWS grid, anchored on MTCODE cells. Unit code, measure, name, count,
        /// price, sum and due date are required through plain joins. The responsible person, three
        /// text groups, two numeric groups and the useful date are optional. The grid row number is
        /// returned as RowNumber.
        /// </summary>
        public async Task<List<PurchaseOrder.Material>> LoadPurchaseOrderOrderGRowsGridAsync(Int32 isn)
        {
            var sql = @" select g.fVALUE as Code 
        , cast(g1.fVALUE as money) as Quantity 
	     , cast(g2.fVALUE as money) as Price 
	     , cast(g3.fVALUE as money) as [Sum] 
	     , g4.fVALUE as UnitCode 
	     , g5.fVALUE as Unit 
	     , cast(g6.fVALUE as datetime) as DueDate 
	     , g7.fVALUE as Name 
	     , isnull(cast(g9.fVALUE as money), 0) as SumNDS 
	     , isnull(g11.fVALUE, '') as RPerson 
	     , isnull(g12.fVALUE, '') as Group1 
	     , isnull(g13.fVALUE, '') as Group2 
	     , isnull(g14.fVALUE, '') as Group3 
	     , isnull(cast(g15.fVALUE as money), 0) as NumGroup1 
	     , isnull(cast(g16.fVALUE as money), 0) as NumGroup2 
	     , isnull(cast(g17.fVALUE as datetime), '') as UsefulDate 
	     , g.fROW as RowNumber 
from DOCSG g 
   join DOCSG g1 on g1.fCOL = 'COUNT' and g1.fGRID = 'ORDGROWS' and g1.fISN = g.fISN and g1.fROW = g.fROW 
   join DOCSG g2 on g2.fCOL = 'PRICE' and g2.fGRID = 'ORDGROWS' and g2.fISN = g.fISN and g2.fROW = g.fROW 
   join DOCSG g3 on g3.fCOL = 'SUM' and g3.fGRID = 'ORDGROWS' and g3.fISN = g.fISN and g3.fROW = g.fROW 
   join DOCSG g4 on g4.fCOL = 'SOUNITCODE' and g4.fGRID = 'ORDGROWS' and g4.fISN = g.fISN and g4.fROW = g.fROW 
   join DOCSG g5 on g5.fCOL = 'SOMEASURE' and g5.fGRID = 'ORDGROWS' and g5.fISN = g.fISN and g5.fROW = g.fROW 
   join DOCSG g6 on g6.fCOL = 'DUEDATE' and g6.fGRID = 'ORDGROWS' and g6.fISN = g.fISN and g6.fROW = g.fROW 
   join DOCSG g7 on g7.fCOL = 'MTNAME' and g7.fGRID = 'ORDGROWS' and g7.fISN = g.fISN and g7.fROW = g.fROW 
   left join DOCSG g9 on g9.fCOL = 'SUMNDS' and g9.fGRID = 'ORDGROWS' and g9.fISN = g.fISN and g9.fROW = g.fROW 
   left join DOCSG g11 on g11.fCOL = 'RPERSON' and g11.fGRID = 'ORDGROWS' and g11.fISN = g.fISN and g11.fROW = g.fROW 
   left join DOCSG g12 on g12.fCOL = 'SOGROUP1' and g12.fGRID = 'ORDGROWS' and g12.fISN = g.fISN and g12.fROW = g.fROW 
   left join DOCSG g13 on g13.fCOL = 'SOGROUP2' and g13.fGRID = 'ORDGROWS' and g13.fISN = g.fISN and g13.fROW = g.fROW 
   left join DOCSG g14 on g14.fCOL = 'SOGROUP3' and g14.fGRID = 'ORDGROWS' and g14.fISN = g.fISN and g14.fROW = g.fROW 
   left join DOCSG g15 on g15.fCOL = 'SONUMGROUP1' and g15.fGRID = 'ORDGROWS' and g15.fISN = g.fISN and g15.fROW = g.fROW 
   left join DOCSG g16 on g16.fCOL = 'SONUMGROUP2' and g16.fGRID = 'ORDGROWS' and g16.fISN = g.fISN and g16.fROW = g.fROW 
   left join DOCSG g17 on g17.fCOL = 'SOUSEFULDATE' and g17.fGRID = 'ORDGROWS' and g17.fISN = g.fISN and g17.fROW = g.fROW 
 where g.fISN = @ISN and g.fGRID = 'ORDGROWS' and g.fCOL = 'MTCODE'";

            var result = await DBService.Connection.QueryAsync<PurchaseOrder.Material>(sql, new { isn = isn });
            return result.ToList();

        }

        /// <summary>
        /// Reads the ORDERROWS grid with the same required and optional columns as ORDGROWS, plus
        /// optional OrdNum and InGrpRow. No row number is returned.
        /// </summary>
        public async Task<List<PurchaseOrder.Material>> LoadPurchaseOrderOrderRowsGridAsync(Int32 isn)
        {
            var sql = @" select g.fVALUE as Code 
        , cast(g1.fVALUE as money) as Quantity 
	     , cast(g2.fVALUE as money) as Price 
	     , cast(g3.fVALUE as money) as [Sum] 
	     , g4.fVALUE as UnitCode 
	     , g5.fVALUE as Unit 
	     , cast(g6.fVALUE as datetime) as DueDate 
	     , g7.fVALUE as Name 
	     , isnull(g8.fVALUE, '') as OrdNum 
	     , isnull(cast(g9.fVALUE as money), 0) as SumNDS 
	     , isnull(cast(g10.fVALUE as int), 0) as InGrpRow 
	     , isnull(g11.fVALUE, '') as RPerson 
	     , isnull(g12.fVALUE, '') as Group1 
	     , isnull(g13.fVALUE, '') as Group2 
	     , isnull(g14.fVALUE, '') as Group3 
	     , isnull(cast(g15.fVALUE as money), 0) as NumGroup1 
	     , isnull(cast(g16.fVALUE as money), 0) as NumGroup2 
	     , isnull(cast(g17.fVALUE as datetime), '') as UsefulDate 
from DOCSG g 
    join DOCSG g1 on g1.fCOL = 'COUNT' and g1.fGRID = 'ORDERROWS' and g1.fISN = g.fISN and g1.fROW = g.fROW 
    join DOCSG g2 on g2.fCOL = 'PRICE' and g2.fGRID = 'ORDERROWS' and g2.fISN = g.fISN and g2.fROW = g.fROW 
    join DOCSG g3 on g3.fCOL = 'SUM' and g3.fGRID = 'ORDERROWS' and g3.fISN = g.fISN and g3.fROW = g.fROW 
    join DOCSG g4 on g4.fCOL = 'SOUNITCODE' and g4.fGRID = 'ORDERROWS' and g4.fISN = g.fISN and g4.fROW = g.fROW 
    join DOCSG g5 on g5.fCOL = 'SOMEASURE' and g5.fGRID = 'ORDERROWS' and g5.fISN = g.fISN and g5.fROW = g.fROW 
    join DOCSG g6 on g6.fCOL = 'DUEDATE' and g6.fGRID = 'ORDERROWS' and g6.fISN = g.fISN and g6.fROW = g.fROW 
    join DOCSG g7 on g7.fCOL = 'MTNAME' and g7.fGRID = 'ORDERROWS' and g7.fISN = g.fISN and g7.fROW = g.fROW 
    left join DOCSG g8 on g8.fCOL = 'ORDNUM' and g8.fGRID = 'ORDERROWS' and g8.fISN = g.fISN and g8.fROW = g.fROW 
    left join DOCSG g9 on g9.fCOL = 'SUMNDS' and g9.fGRID = 'ORDERROWS' and g9.fISN = g.fISN and g9.fROW = g.fROW 
    left join DOCSG g10 on g10.fCOL = 'INGRPROW' and g10.fGRID = 'ORDERROWS' and g10.fISN = g.fISN and g10.fROW = g.fROW 
    left join DOCSG g11 on g11.fCOL = 'RPERSON' and g11.fGRID = 'ORDERROWS' and g11.fISN = g.fISN and g11.fROW = g.fROW 
    left join DOCSG g12 on g12.fCOL = 'SOGROUP1' and g12.fGRID = 'ORDERROWS' and g12.fISN = g.fISN and g12.fROW = g.fROW 
    left join DOCSG g13 on g13.fCOL = 'SOGROUP2' and g13.fGRID = 'ORDERROWS' and g13.fISN = g.fISN and g13.fROW = g.fROW 
    left join DOCSG g14 on g14.fCOL = 'SOGROUP3' and g14.fGRID = 'ORDERROWS' and g14.fISN = g.fISN and g14.fROW = g.fROW 
    left join DOCSG g15 on g15.fCOL = 'SONUMGROUP1' and g15.fGRID = 'ORDERROWS' and g15.fISN = g.fISN and g15.fROW = g.fROW 
    left join DOCSG g16 on g16.fCOL = 'SONUMGROUP2' and g16.fGRID = 'ORDERROWS' and g16.fISN = g.fISN and g16.fROW = g.fROW 
    left join DOCSG g17 on g17.fCOL = 'SOUSEFULDATE' and g17.fGRID = 'ORDERROWS' and g17.fISN = g.fISN and g17.fROW = g.fROW 
 where g.fISN = @ISN and g.fGRID = 'ORDERROWS' and g.fCOL = 'MTCODE' 
";

            var result = await DBService.Connection.QueryAsync<PurchaseOrder.Material>(sql, new { isn = isn });
            return result.ToList();
        }

        /// <summary>
        /// Maps an accounting type code to the four flags that StoreOrderOpAsync passes to its
        /// stored procedure. Every supported code sets all four outputs, and any other code throws.
        /// </summary>
        private void GetAccountingProperties(string accounting, out bool affectRest, out bool checkLimit, out bool checkWithReserve, out bool allowCreateId)
        {
            // Matching is exact and case-sensitive, so "bd" throws. A null code also falls through
            // to the default branch and throws, with an empty value in the message.
            switch (accounting)
            {
                // BD, BS, PR and SS affect the rest and allow creating an id, without limit or
                // reserve checks.
                case "BD":
                case "BS":
                case "PR":
                case "SS":
                    affectRest = true;
                    checkLimit = false;
                    checkWithReserve = false;
                    allowCreateId = true;
                    break;
                // BM, SW, SO and BQ turn all four flags off.
                case "BM":
                case "SW":
                case "SO":
                case "BQ":
                    affectRest = false;
                    checkLimit = false;
                    checkWithReserve = false;
                    allowCreateId = false;
                    break;
                // ID is the only code that checks the limit with reserve; it also affects the rest
                // but does not allow creating an id.
                case "ID":
                    affectRest = true;
                    checkLimit = true;
                    checkWithReserve = true;
                    allowCreateId = false;
                    break;
                default:
                    throw new ArgumentException($"The value '{accounting}' is not supported.");
            }
        }

        /// <summary>
        /// Finds at most one order item (an ORDERROWID row) that has at least one ORDERROWS
        /// movement and satisfies whichever filters the caller supplies. Each filter is added to
        /// the query only when its argument is present. Returns null when nothing matches.
        /// </summary>
        public async Task<OrderItem> GetOneOrderItemAsync(string accounting = null, string op = null, string dbcr = null, int? orderISN = null, int? mtISN = null, bool roundPrice = false, decimal? price = null, string unitCode = null, bool useGroupProperties = false, string group1 = "", string group2 = "", string group3 = "", decimal numberProperty1 = 0, decimal numberProperty2 = 0, DateTime? lifeDate = null)
        {
            StringBuilder sql = new();
            // Top(1) keeps the result to a single row, so QuerySingleOrDefaultAsync never sees
            // several. The join to ORDERROWS is what lets type, operation and debit/credit be
            // filtered, and it also excludes ids with no movements. "where 1 = 1" lets every
            // optional filter start with "and".
            sql.AppendLine(@"select Top(1) id.fROWID as RowId 
     , id.fORDERISN as OrderISN 
     , id.fMTISN as MTISN 
     , id.fPRICE as Price 
     , id.fQNTUNITCODE as MeasurementUnit 
     , id.fGROUP1 as Group1 
     , id.fGROUP2 as Group2 
     , id.fGROUP3 as Group3 
     , id.fNUMBERPROPERTY1 as NumberProperty1 
     , id.fNUMBERPROPERTY2 as NumberProperty2 
     , id.fLIFEDATE as LifeDate 
     , id.fENDDATE as EndDate 
     , id.fRPERSON as ResponsiblePerson 
     , id.fOWN as Own 
from ORDERROWID id 
   join ORDERROWS r on (r.fROWID = id.fROWID) 
where 1 = 1");

            var args = new DynamicParameters();
            // Null and empty strings both mean "no filter" for the type, operation, debit/credit
            // and unit arguments.
            if (!string.IsNullOrEmpty(accounting))
            {
                sql.AppendLine("  and r.fTYPE = @Type");
                args.Add("@Type", accounting);
            }

            if (!string.IsNullOrEmpty(op))
            {
                sql.AppendLine("  and r.fOP = @OP");
                args.Add("@OP", op);
            }

            if (!string.IsNullOrEmpty(dbcr))
            {
                sql.AppendLine("  and r.fDBCR = @DBCR");
                args.Add("@DBCR", dbcr);
            }

            // For the nullable ids, only null skips the filter; a value of 0 filters on 0.
            if (orderISN.HasValue)
            {
                sql.AppendLine("  and id.fORDERISN = @OrderISN");
                args.Add("@OrderISN", orderISN);
            }

            if (mtISN.HasValue)
            {
                sql.AppendLine("  and id.fMTISN = @MTISN");
                args.Add("@MTISN", mtISN);
            }

            // Without rounding the range collapses to a single value, so price 10.00 matches only
            // 10.00. With rounding, a tolerance of 0.05 gives 9.95 to 10.05 inclusive. A null
            // price removes the price condition altogether.
            if (price.HasValue)
            {
                sql.AppendLine("  and id.fPRICE between @MinPrice and @MaxPrice");
                // The tolerance is read from the IGNSIZEOFPRICE parameter once for each bound, so
                // both bounds use the same setting.
                args.Add("@MinPrice", price - (roundPrice ? await DBService.ParamRepository.GetDecimalParamAsync("IGNSIZEOFPRICE", -1) : 0));
                args.Add("@MaxPrice", price + (roundPrice ? await DBService.ParamRepository.GetDecimalParamAsync("IGNSIZEOFPRICE", -1) : 0));
            }

            if (!string.IsNullOrEmpty(unitCode))
            {
                sql.AppendLine("  and id.fQNTUNITCODE = @UnitCode");
                args.Add("@UnitCode", unitCode);
            }

            // When group properties are used, all six must match exactly. Empty strings and zeros
            // are therefore real values to match, not wildcards.
            if (useGroupProperties)
            {
                sql.AppendLine(@"  and id.fGROUP1 = @Group1 
  and id.fGROUP2 = @Group2 
  and id.fGROUP3 = @Group3 
  and id.fNUMBERPROPERTY1 = @NumberProperty1 
  and id.fNUMBERPROPERTY2 = @NumberProperty2 
  and id.fLIFEDATE = @LifeDate");

                args.Add("@Group1", group1);
                args.Add("@Group2", group2);
                args.Add("@Group3", group3);
                args.Add("@NumberProperty1", numberProperty1);
                args.Add("@NumberProperty2", numberProperty2);
                // A null lifeDate becomes Constants.LastRemDate, the same value StoreOrderOpAsync
                // stores for an item without a life date.
                args.Add("@LifeDate", lifeDate.HasValue ? lifeDate : Constants.LastRemDate);
            }

            var result = await DBService.Connection.QuerySingleOrDefaultAsync<OrderItem>(sql.ToString(), args);

            return result;
        }

        /// <summary>
        /// Tries up to 17 lookups from strictest to loosest and returns the first hit. Each tier
        /// tries the displayed price, then priceWithVAT, each first exactly and then within the
        /// IGNSIZEOFPRICE tolerance. The tiers are: unit plus properties, properties without unit,
        /// properties reset to defaults, and no properties. A final call keeps only type,
        /// operation, debit/credit, order and material.
        /// </summary>
        public async Task<OrderItem> GetMostSimilarOrderItemAsync(string accounting = null, string op = null, string dbcr = null, int? orderISN = null, int? mtISN = null, decimal? price = null, string unitCode = null, string group1 = "", string group2 = "", string group3 = "", decimal numberProperty1 = 0, decimal numberProperty2 = 0, DateTime? lifeDate = null, decimal? priceWithVAT = null)
        {
            OrderItem oitem = null;
            // με επίπεδο ακρίβειας Άριθμο Τηρουμένου Διαγράμματος Παραγγελιών, Τύπο,
            // Κίνηση, Τιμή (εμφαν. τιμή), Μέτρο Εφοδιασμού (εμφαν.), 
            // Ιδιότητες (3 ομάδες, 2 αριθμ., Ημερ. ισχύος)
            oitem = await GetOneOrderItemAsync(
                            accounting: accounting, op: op, dbcr: dbcr, orderISN: orderISN, mtISN: mtISN, roundPrice: false, price: price, unitCode: unitCode,
                            useGroupProperties: true, group1: group1, group2: group2, group3: group3, numberProperty1: numberProperty1, numberProperty2: numberProperty2, lifeDate: lifeDate);

            // Returning at the first hit means a stricter match always wins over any looser one,
            // even if the looser one would also match.
            if (oitem != null)
                return oitem;

            // με επίπεδο ακρίβειας Άριθμο Τηρουμένου Διαγράμματος Παραγγελιών, Τύπο,
            // Κίνηση, Τιμή (τιμολογ.), Μέτρο Εφοδιασμού (εμφαν.), 
            // Ιδιότητες (3 ομάδες, 2 αριθμ., Ημερ. ισχύος)
            oitem = await GetOneOrderItemAsync(
                            accounting: accounting, op: op, dbcr: dbcr, orderISN: orderISN, mtISN: mtISN, roundPrice: false, price: priceWithVAT, unitCode: unitCode,
                            useGroupProperties: true, group1: group1, group2: group2, group3: group3, numberProperty1: numberProperty1, numberProperty2: numberProperty2, lifeDate: lifeDate);

            // If priceWithVAT is null, this attempt and every other priceWithVAT attempt drop the
            // price condition, so they can match an item at any price.
            if (oitem != null)
                return oitem;

            // με επίπεδο ακρίβειας Άριθμο Τηρουμένου Διαγράμματος Παραγγελιών, Τύπο,
            // Κίνηση, Τιμή (εμφαν.), Μέτρο Εφοδιασμού (εμφαν.), 
            // Ιδιότητες (3 ομάδες, 2 αριθμ., Ημερ. ισχύος), Ρυθμός τιμών = Στο δεξιό μέρος της υποδιαστολής

            oitem = await GetOneOrderItemAsync(
                            accounting: accounting, op: op, dbcr: dbcr, orderISN: orderISN, mtISN: mtISN, roundPrice: true, price: price, unitCode: unitCode,
                            useGroupProperties: true, group1: group1, group2: group2, group3: group3, numberProperty1: numberProperty1, numberProperty2: numberProperty2, lifeDate: lifeDate);

            if (oitem != null)
                return oitem;

            // με επίπεδο ακρίβειας Άριθμο Τηρουμένου Διαγράμματος Παραγγελιών, Τύπο,
            // Κίνηση, Τιμή (τιμολογ.), Μέτρο Εφοδιασμού (εμφαν.), 
            // Ιδιότητες (3 ομάδες, 2 αριθμ., Ημερ. ισχύος), Ρυθμός τιμών = Στο δεξιό μέρος της υποδιαστολής

            oitem = await GetOneOrderItemAsync(
                            accounting: accounting, op: op, dbcr: dbcr, orderISN: orderISN, mtISN: mtISN, roundPrice: true, price: priceWithVAT, unitCode: unitCode,
                            useGroupProperties: true, group1: group1, group2: group2, group3: group3, numberProperty1: numberProperty1, numberProperty2: numberProperty2, lifeDate: lifeDate);

            // From the next attempt on, unitCode is null, so the stored unit no longer has to
            // match.
            if (oitem != null)
                return oitem;

            // με επίπεδο ακρίβειας Άριθμο Τηρουμένου Διαγράμματος Παραγγελιών, Τύπο,
            // Κίνηση, Τιμή (εμφαν.), Ιδιότητες (3 ομάδες, 2 αριθμ., Ημερ. ισχύος)

            oitem = await GetOneOrderItemAsync(
                            accounting: accounting, op: op, dbcr: dbcr, orderISN: orderISN, mtISN: mtISN, roundPrice: false, price: price, unitCode: null,
                            useGroupProperties: true, group1: group1, group2: group2, group3: group3, numberProperty1: numberProperty1, numberProperty2: numberProperty2, lifeDate: lifeDate);

            if (oitem != null)
                return oitem;

            // με επίπεδο ακρίβειας Άριθμο Τηρουμένου Διαγράμματος Παραγγελιών, Τύπο,
            // Κίνηση, Τιμή (τιμολογ.), Ιδιότητες (3 ομάδες, 2 αριθμ., Ημερ. ισχύος)

            oitem = await GetOneOrderItemAsync(
                            accounting: accounting, op: op, dbcr: dbcr, orderISN: orderISN, mtISN: mtISN, roundPrice: false, price: priceWithVAT, unitCode: null,
                            useGroupProperties: true, group1: group1, group2: group2, group3: group3, numberProperty1: numberProperty1, numberProperty2: numberProperty2, lifeDate: lifeDate);

            if (oitem != null)
                return oitem;

            // με επίπεδο ακρίβειας Άριθμο Τηρουμένου Διαγράμματος Παραγγελιών, Τύπο,
            // Κίνηση, Τιμή (εμφαν.), Ιδιότητες (3 ομάδες, 2 αριθμ., Ημερ. ισχύος), Ρυθμός τιμών = Στο δεξιό μέρος της υποδιαστολής

            oitem = await GetOneOrderItemAsync(
                            accounting: accounting, op: op, dbcr: dbcr, orderISN: orderISN, mtISN: mtISN, roundPrice: true, price: price, unitCode: null,
                            useGroupProperties: true, group1: group1, group2: group2, group3: group3, numberProperty1: numberProperty1, numberProperty2: numberProperty2, lifeDate: lifeDate);

            if (oitem != null)
                return oitem;

            // με επίπεδο ακρίβειας Άριθμο Τηρουμένου Διαγράμματος Παραγγελιών, Τύπο,
            // Κίνηση, Τιμή (τιμολογ.), Ιδιότητες (3 ομάδες, 2 αριθμ., Ημερ. ισχύος), Ρυθμός τιμών = Στο δεξιό μέρος της υποδιαστολής
            oitem = await GetOneOrderItemAsync(
                            accounting: accounting, op: op, dbcr: dbcr, orderISN: orderISN, mtISN: mtISN, roundPrice: true, price: priceWithVAT, unitCode: null,
                            useGroupProperties: true, group1: group1, group2: group2, group3: group3, numberProperty1: numberProperty1, numberProperty2: numberProperty2, lifeDate: lifeDate);

            // The next four attempts still compare properties, but against empty groups, zero
            // numbers and LastRemDate. They therefore find only items stored without those
            // properties.
            if (oitem != null)
                return oitem;

            // με επίπεδο ακρίβειας Άριθμο Τηρουμένου Διαγράμματος Παραγγελιών, Τύπο,
            // Κίνηση, Τιμή (εμφαν.)

            oitem = await GetOneOrderItemAsync(
                            accounting: accounting, op: op, dbcr: dbcr, orderISN: orderISN, mtISN: mtISN, roundPrice: false, price: price, unitCode: null,
                            useGroupProperties: true, group1: "", group2: "", group3: "", numberProperty1: 0, numberProperty2: 0, lifeDate: null);

            if (oitem != null)
                return oitem;

            // με επίπεδο ακρίβειας Άριθμο Τηρουμένου Διαγράμματος Παραγγελιών, Τύπο,
            // Κίνηση, Τιμή (τιμολογ.)
            oitem = await GetOneOrderItemAsync(
                            accounting: accounting, op: op, dbcr: dbcr, orderISN: orderISN, mtISN: mtISN, roundPrice: false, price: priceWithVAT, unitCode: null,
                            useGroupProperties: true, group1: "", group2: "", group3: "", numberProperty1: 0, numberProperty2: 0, lifeDate: null);

            if (oitem != null)
                return oitem;

            // με επίπεδο ακρίβειας Άριθμο Τηρουμένου Διαγράμματος Παραγγελιών, Τύπο, 
            // Κίνηση, Τιμή (εμφαν.), Ρυθμός τιμών = Στο δεξιό μέρος της υποδιαστολής
            oitem = await GetOneOrderItemAsync(
                            accounting: accounting, op: op, dbcr: dbcr, orderISN: orderISN, mtISN: mtISN, roundPrice: true, price: price, unitCode: null,
                            useGroupProperties: true, group1: "", group2: "", group3: "", numberProperty1: 0, numberProperty2: 0, lifeDate: null);

            if (oitem != null)
                return oitem;

            // με επίπεδο ακρίβειας Άριθμο Τηρουμένου Διαγράμματος Παραγγελιών, Τύπο, 
            // Κίνηση, Τιμή (τιμολογ.), Ρυθμός τιμών = Στο δεξιό μέρος της υποδιαστολής
            oitem = await GetOneOrderItemAsync(
                            accounting: accounting, op: op, dbcr: dbcr, orderISN: orderISN, mtISN: mtISN, roundPrice: true, price: priceWithVAT, unitCode: null,
                            useGroupProperties: true, group1: "", group2: "", group3: "", numberProperty1: 0, numberProperty2: 0, lifeDate: null);

            // From here the property filter is switched off entirely, leaving price as the last
            // distinguishing condition.
            if (oitem != null)
                return oitem;

            // με επίπεδο ακρίβειας Άριθμο Τηρουμένου Διαγράμματος Παραγγελιών, Τύπο, 
            // Κίνηση, Τιμή (εμφαν.)
            oitem = await GetOneOrderItemAsync(
                            accounting: accounting, op: op, dbcr: dbcr, orderISN: orderISN, mtISN: mtISN, roundPrice: false, price: price, unitCode: null,
                            useGroupProperties: false);

            if (oitem != null)
                return oitem;

            // με επίπεδο ακρίβειας Άριθμο Τηρουμένου Διαγράμματος Παραγγελιών, Τύπο, 
            // Κίνηση, Τιμή (τιμολογ.)
            oitem = await GetOneOrderItemAsync(
                            accounting: accounting, op: op, dbcr: dbcr, orderISN: orderISN, mtISN: mtISN, roundPrice: false, price: priceWithVAT, unitCode: null,
                            useGroupProperties: false);

            if (oitem != null)
                return oitem;

            // με επίπεδο ακρίβειας Άριθμο Τηρουμένου Διαγράμματος Παραγγελιών, Τύπο, 
            // Κίνηση, Τιμή (εμφαν.), Ρυθμός τιμών = Στο δεξιό μέρος της υποδιαστολής
            oitem = await GetOneOrderItemAsync(
                            accounting: accounting, op: op, dbcr: dbcr, orderISN: orderISN, mtISN: mtISN, roundPrice: true, price: price, unitCode: null,
                            useGroupProperties: false);

            if (oitem != null)
                return oitem;

            // με επίπεδο ακρίβειας Άριθμο Τηρουμένου Διαγράμματος Παραγγελιών, Τύπο, 
            // Κίνηση, Τιμή (τιμολογ.), Ρυθμός τιμών = Στο δεξιό μέρος της υποδιαστολής
            oitem = await GetOneOrderItemAsync(
                            accounting: accounting, op: op, dbcr: dbcr, orderISN: orderISN, mtISN: mtISN, roundPrice: true, price: priceWithVAT, unitCode: null,
                            useGroupProperties: false);

            // The final call passes no price and no properties, so any item with a movement of the
            // given type, operation and direction for the order and material qualifies.
            if (oitem != null)
                return oitem;

            // με επίπεδο ακρίβειας Άριθμο Τηρουμένου Διαγράμματος Παραγγελιών, Τύπο, 
            // Κίνηση
            oitem = await GetOneOrderItemAsync(
                            accounting: accounting, op: op, dbcr: dbcr, orderISN: orderISN, mtISN: mtISN);

            // Null here means not even the loosest filter matched.
            return oitem;

        }

        /// <summary>
        /// Loads one order item by its row id. Unlike GetOneOrderItemAsync, it does not join
        /// ORDERROWS, so it also finds ids that have no movements yet. Returns null when the id is
        /// unknown.
        /// </summary>
        public async Task<OrderItem> LoadOrderItemByRowIdAsync(Int32 rowID)
        {
            var sql = @"select Top(1) id.fROWID as RowId 
     , id.fORDERISN as OrderISN 
     , id.fMTISN as MTISN 
     , id.fPRICE as Price 
     , id.fQNTUNITCODE as MeasurementUnit 
     , id.fGROUP1 as Group1 
     , id.fGROUP2 as Group2 
     , id.fGROUP3 as Group3 
     , id.fNUMBERPROPERTY1 as NumberProperty1 
     , id.fNUMBERPROPERTY2 as NumberProperty2 
     , id.fLIFEDATE as LifeDate 
     , id.fENDDATE as EndDate 
     , id.fRPERSON as ResponsiblePerson 
     , id.fOWN as Own 
from ORDERROWID id 
where id.fROWID = @RowID";

            var result = await DBService.Connection.QuerySingleOrDefaultAsync<OrderItem>(sql, new { RowID = rowID });

            return result;
        }

        /// <summary>
        /// Inserts one due-date revision row: the document ISN goes into fBASE, along with the
        /// order row id, the revision date, the quantity and the new due date. Nothing is returned,
        /// and no existing row is checked or replaced, so repeated calls add repeated rows.
        /// </summary>
        public async Task StoreDueDateRvsOperationsAsync(Int32 isn, Int32 rowID, DateTime date, decimal quantity, DateTime dueDate)
        {
            var sql = @"insert into DUEDATEREVISION 
   ( fBASE 
   , fROWID 
   , fDATE 
   , fQUANTITY 
   , fDUEDATE 
   ) 
values 
   ( @ISN 
   , @RowID 
   , @Date 
   , @Quantity 
   , @DueDate 
   )";

            // isn binds to @ISN, and the remaining anonymous members match their named parameters.
            await DBService.Connection.ExecuteAsync(sql, new { isn = isn, RowID = rowID, Date = date, Quantity = quantity, DueDate = dueDate });
        }

        /// <summary>
        /// Reports whether no PR-type rest quantity is still positive for any material row of the
        /// given order. Zero and negative rests count as done, and an order with no PR rest rows at
        /// all counts as completed.
        /// </summary>
        public async Task<bool> IsBaseOrderMaterialPartCompleted(int isn)
        {
            // The PR type and the order filter sit in the join condition, so only rest rows of
            // that type whose id belongs to the order are returned.
            var sql = @"select r.fQUANTITY 
from ORDERREST r 
    join ORDERROWID i on (r.fROWID = i.fROWID and r.fTYPE = 'PR' and i.fORDERISN = @ISN)";

            var result = await DBService.Connection.QueryAsync<decimal>(sql, new { isn = isn });
            // For example, rests of 0, -1 and 3 return false at the 3. An empty result skips the
            // loop and returns true.
            foreach (var item in result)
            {
                if (item > 0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Reports whether every service line of the order has a net PR quantity of zero or less.
        /// An order with no PR history counts as completed.
        /// </summary>
        public async Task<bool> IsBaseOrderServicePartCompleted(int isn)
        {
            // Debit movements add and all other directions subtract, grouped per service code,
            // name and price. Debits of 5 and a credit of 3 on one line leave 2, which makes the
            // method return false.
            var sql = @"select sum(case h.fDBCR 
               when 'D' then h.fQUANTITY 
               else         -h.fQUANTITY 
           end) as fQUANTITY 
from ORDERHI h 
    join ORDERHIID id on(h.fROWID = id.fROWID) 
where h.fTYPE = 'PR' and id.fORDERISN = @ISN 
group by id.fOBJECTCODE, id.fOBJECTNAME, id.fPRICE";

            var result = await DBService.Connection.QueryAsync<decimal>(sql, new { isn = isn });
            foreach (var item in result)
            {
                if (item > 0)
                    return false;
            }

            return true;
        }

        public async Task<Tuple<decimal, string>> GetOrderPropertiesForService(int orderISN, string serviceCode, string serverName, decimal price)
        {
            // Ίδια Τιμή
            var sql = @"select distinct id.fPRICE as Item1 
               ,id.fCUR as Item2 
from ORDERHI h 
    join ORDERHIID id on (h.fROWID = id.fROWID) 
where id.fORDERISN = @OrderISN 
  and id.fOBJECTCODE = @ServiceCode 
  and id.fOBJECTNAME = @ServiceName 
  and h.fPRICE = @Price";

            // The column aliases Item1 and Item2 line up with the tuple's constructor. Because
            // QuerySingleOrDefaultAsync is used, more than one distinct price and currency pair at
            // the exact price makes Dapper throw rather than pick one.
            Tuple<decimal, string> result = await DBService.Connection.QuerySingleOrDefaultAsync<Tuple<decimal, string>>(sql, new { OrderISN = orderISN, ServiceCode = serviceCode, ServiceName = serverName, Price = price });
            if (result != null)
                return result;

            // Παρόμοια Τιμή
            sql = @"select distinct id.fPRICE as Item1 
               ,id.fCUR as Item2 
from ORDERHI h 
    join ORDERHIID id on (h.fROWID = id.fROWID) 
where id.fORDERISN = @OrderISN 
  and id.fOBJECTCODE = @ServiceCode 
  and id.fOBJECTNAME = @ServiceName 
  and h.fPRICE between @MinPrice and @MaxPrice";
            // With a tolerance of 0.5 and price 100, movements priced from 99.5 to 100.5 inclusive
            // qualify.
            var roundNo = await DBService.ParamRepository.GetDecimalParamAsync("IGNSIZEOFPRICE", -1);
            var result1 = await DBService.Connection.QueryAsync<Tuple<decimal, string>>(sql, new { OrderISN = orderISN, ServiceCode = serviceCode, ServiceName = serverName, MinPrice = (price - roundNo), MaxPrice = (price + roundNo) });
            // A within-tolerance match is accepted only when it yields exactly one distinct pair.
            // Two candidates fall through to the next query instead of one being chosen.
            if (result1 != null && result1.Count() == 1)
                return new Tuple<decimal, string>(result1.ElementAt(0).Item1, result1.ElementAt(0).Item2);

            // Μόνο μία
            sql = @"select distinct id.fPRICE as Item1 
               ,id.fCUR as Item2 
from ORDERHIID id 
where id.fORDERISN = @OrderISN 
  and id.fOBJECTCODE = @ServiceCode 
  and id.fOBJECTNAME = @ServiceName ";
            // This query reads ORDERHIID alone, so it ignores movement prices and also finds
            // services that have no movements.
            var result2 = await DBService.Connection.QueryAsync<Tuple<decimal, string>>(sql, new { OrderISN = orderISN, ServiceCode = serviceCode, ServiceName = serverName });
            if (result2 != null && result2.Count() == 1)
                return new Tuple<decimal, string>(result2.ElementAt(0).Item1, result2.ElementAt(0).Item2);

            // No unique pair was found by any of the three queries.
            return null;
        }

        /// <summary>
        /// Looks up the order ISN, price and currency for one service row id using a plain
        /// SqlCommand on the shared connection. Returns null when the id does not exist.
        /// </summary>
        public async Task<Tuple<int, decimal, string>> GetOrderPropertiesForServiceByRowID(int RowID)
        {
            Tuple<int, decimal, string> result = null;
            using SqlCommand cmd = DBService.Connection.CreateCommand();
            cmd.CommandText = @"
                    select top(1) fORDERISN, fPRICE, fCUR
                    from ORDERHIID
                    where fROWID = @RowID";
            // AddWithValue infers the parameter type from the int argument.
            cmd.Parameters.AddWithValue("@RowID", RowID);
            using var reader = await cmd.ExecuteReaderAsync();
            // HasRows is checked first so that a missing id leaves result null instead of reading
            // an empty reader.
            if (reader.HasRows)
            {
                await reader.ReadAsync();
                // The typed getters throw if the stored value is NULL, so a row lacking an order
                // ISN, price or currency fails here instead of returning a partial tuple.
                var orderISN = reader.GetInt32(reader.GetOrdinal("fORDERISN"));
                var price = reader.GetDecimal(reader.GetOrdinal("fPRICE"));
                var cur = reader.GetString(reader.GetOrdinal("fCUR"));

                result = new Tuple<int, decimal, string>(orderISN, price, cur);
            }
            return result;
        }
    }
}
