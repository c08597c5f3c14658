/*
 * Reads material and material-unit records through two stored procedures called with Dapper on the
 * connection held by DBService, sending a mode and key values and reading almost every field back
 * as output parameters rather than as a result set. Each public overload takes either a numeric
 * ISN or a code and forwards to a private worker, where an ISN of -1 means "look up by code" and
 * selects mode 2. The unit lookup by code first resolves the material ISN through
 * DBService.FolderRepository, and the unit lookup by ISN calls the material lookup to recover the
 * material code. Both workers return null when the procedure's outputs show that nothing matched.
 */
using QuataVik.Enterpise.Service.Entities;
using Dapper;
using System;
using System.Data;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service.DAL
{
    public class MaterialRepository
    {
        /// <summary>
        /// Shared service that supplies both the open connection used for every procedure call and
        /// the FolderRepository used to resolve a material code to its ISN.
        /// </summary>
        private readonly DBService DBService;

        public MaterialRepository(DBService dBService)
        {
            DBService = dBService;
        }

        /// <summary>
        /// Loads by ISN and passes an empty code, so the worker sends Mode 1; an ISN of -1 here
        /// would instead be handled as a lookup by empty code.
        /// </summary>
        public async Task<Material> LoadMaterialAsync(int isn)
        {
            return await LoadMaterialAsync(isn, "");
        }
        /// <summary>
        /// Loads by code; -1 is the sentinel that makes the worker pick Mode 2 and send the code.
        /// </summary>
        public async Task<Material> LoadMaterialAsync(string code)
        {
            return await LoadMaterialAsync(-1, code);
        }
        /// <summary>
        /// Both public overloads always pass both arguments, so the defaults here only matter for
        /// direct calls within this class.
        /// </summary>
        private async Task<Material> LoadMaterialAsync(int isn = -1, string code = "")
        {
            var sql = "aspe_LoadMaterialDesc";
            var parameters = new DynamicParameters();

            // Example: isn = 42 gives Mode 2? No: isn = 42 gives Mode 1 and sends an empty @Code,
            // while isn = -1 with code "A1" gives Mode 2 and sends @ISN as -1 with @Code "A1".
            parameters.Add("@Mode", isn == -1 ? 2 : 1, dbType: DbType.Int32);//1 - load by ISN
            // InputOutput so that in Mode 2 the procedure can hand back the ISN it found for the
            // code.
            parameters.Add("@ISN", isn, dbType: DbType.Int32, direction: ParameterDirection.InputOutput);
            // The caller's code is dropped when an ISN is given; InputOutput lets Mode 1 return
            // the material's code.
            parameters.Add("@Code", isn == -1 ? code : "", dbType: DbType.String, direction: ParameterDirection.InputOutput);
            //параметры выходные
            parameters.Add("@Name", dbType: DbType.String, direction: ParameterDirection.Output, size: 100);
            // Output strings are declared with a size so the provider allocates a buffer of that
            // length; these sizes cap what can come back.
            parameters.Add("@Ename", dbType: DbType.String, direction: ParameterDirection.Output, size: 100);
            parameters.Add("@QntUnitCode", dbType: DbType.String, direction: ParameterDirection.Output, size: 3);
            parameters.Add("@QntUnitBrief", dbType: DbType.String, direction: ParameterDirection.Output, size: 6);
            parameters.Add("@QntUnitEBrief", dbType: DbType.String, direction: ParameterDirection.Output, size: 6);
            // Boolean outputs arrive as bit values and are read with Get<bool> in the mapping
            // below.
            parameters.Add("@HaveFraction", dbType: DbType.Boolean, direction: ParameterDirection.Output);
            parameters.Add("@Acc", dbType: DbType.String, direction: ParameterDirection.Output, size: 12);
            parameters.Add("@MtGroup", dbType: DbType.String, direction: ParameterDirection.Output, size: 6);
            parameters.Add("@Descr", dbType: DbType.String, direction: ParameterDirection.Output, size: 50);
            parameters.Add("@Maker", dbType: DbType.String, direction: ParameterDirection.Output, size: 2);
            parameters.Add("@ExpMethod", dbType: DbType.String, direction: ParameterDirection.Output, size: 1);
            parameters.Add("@SaleCurCode", dbType: DbType.String, direction: ParameterDirection.Output, size: 3);
            parameters.Add("@SalePrice", dbType: DbType.Decimal, direction: ParameterDirection.Output);
            parameters.Add("@SalePriceAMD", dbType: DbType.Decimal, direction: ParameterDirection.Output);
            parameters.Add("@ExpAcc", dbType: DbType.String, direction: ParameterDirection.Output, size: 12);
            parameters.Add("@IncAcc", dbType: DbType.String, direction: ParameterDirection.Output, size: 12);
            parameters.Add("@Barcode", dbType: DbType.String, direction: ParameterDirection.Output, size: 13);
            parameters.Add("@Netweight", dbType: DbType.Decimal, direction: ParameterDirection.Output);
            parameters.Add("@Brweight", dbType: DbType.Decimal, direction: ParameterDirection.Output);
            parameters.Add("@SizeM3", dbType: DbType.Decimal, direction: ParameterDirection.Output);
            parameters.Add("@UsefulDate", dbType: DbType.Boolean, direction: ParameterDirection.Output);
            parameters.Add("@UseGroup1", dbType: DbType.Boolean, direction: ParameterDirection.Output);
            parameters.Add("@CustomsCode", dbType: DbType.String, direction: ParameterDirection.Output, size: 11);
            parameters.Add("@CustomsCur", dbType: DbType.String, direction: ParameterDirection.Output, size: 3);
            parameters.Add("@CustomsCost", dbType: DbType.Decimal, direction: ParameterDirection.Output);
            parameters.Add("@CustomsTax", dbType: DbType.Boolean, direction: ParameterDirection.Output);
            parameters.Add("@IsCertificated", dbType: DbType.Boolean, direction: ParameterDirection.Output);
            parameters.Add("@IsOutputGood", dbType: DbType.Boolean, direction: ParameterDirection.Output);
            parameters.Add("@WorkShop", dbType: DbType.String, direction: ParameterDirection.Output, size: 3);
            parameters.Add("@Closed", dbType: DbType.Boolean, direction: ParameterDirection.Output);
            parameters.Add("@Requestable", dbType: DbType.Boolean, direction: ParameterDirection.Output);
            parameters.Add("@DefaultQntUnitCode", dbType: DbType.String, direction: ParameterDirection.Output, size: 3);
            parameters.Add("@UseNumberProperty1", dbType: DbType.Boolean, direction: ParameterDirection.Output);
            parameters.Add("@UseNumberProperty2", dbType: DbType.Boolean, direction: ParameterDirection.Output);
            parameters.Add("@UseGroup2", dbType: DbType.Boolean, direction: ParameterDirection.Output);
            parameters.Add("@UseGroup3", dbType: DbType.Boolean, direction: ParameterDirection.Output);
            parameters.Add("@IsContainer", dbType: DbType.Boolean, direction: ParameterDirection.Output);
            parameters.Add("@ZeroVAT", dbType: DbType.Boolean, direction: ParameterDirection.Output);
            parameters.Add("@ExpAccR", dbType: DbType.String, direction: ParameterDirection.Output, size: 12);
            parameters.Add("@IncAccR", dbType: DbType.String, direction: ParameterDirection.Output, size: 12);
            parameters.Add("@IsWithSeries", dbType: DbType.Boolean, direction: ParameterDirection.Output);
            parameters.Add("@MtAccOnDep", dbType: DbType.String, direction: ParameterDirection.Output, size: 12);
            parameters.Add("@CPACode", dbType: DbType.String, direction: ParameterDirection.Output, size: 20);
            parameters.Add("@IsExportedB2B", dbType: DbType.Boolean, direction: ParameterDirection.Output);
            parameters.Add("@DirectCostItem", dbType: DbType.String, direction: ParameterDirection.Output, size: 3);
            parameters.Add("@IndirectCostItem", dbType: DbType.String, direction: ParameterDirection.Output, size: 3);
            parameters.Add("@DefaultQntBrief", dbType: DbType.String, direction: ParameterDirection.Output, size: 6);
            parameters.Add("@DefaultQntEBrief", dbType: DbType.String, direction: ParameterDirection.Output, size: 6);
            // Last declared output; every output must be declared before the call, because values
            // can only be read back from parameters that were added.
            parameters.Add("@ExciseCoefficient", dbType: DbType.Decimal, direction: ParameterDirection.Output);

            // ExecuteAsync runs the procedure without reading rows; the outputs are only filled in
            // after this await completes.
            await DBService.Connection.ExecuteAsync(sql, parameters, commandType: CommandType.StoredProcedure);
            Material holder;
            // && binds tighter than ||, so this reads as (loaded by ISN and the returned @ISN is
            // not -1) or (loaded by code and the returned @Code is not blank); for example, a
            // lookup by code that returns an empty @Code yields null.
            if (isn != -1 && parameters.Get<int>("@ISN") != -1 || (isn == -1 && !string.IsNullOrWhiteSpace(parameters.Get<string>("@Code"))))
            {
                // Entity names differ from parameter names, e.g. @SalePriceAMD maps to Price and
                // @SalePrice to PriceInCurrency, and @Acc to AccumulativeAccount; renaming either
                // side breaks the pairing silently.
                holder = new Material()
                {
                    ISN = parameters.Get<int>("@ISN"),
                    Code = parameters.Get<string>("@Code"),
                    Name = parameters.Get<string>("@Name"),
                    NameInEnglish = parameters.Get<string>("@Ename"),
                    MeasurementUnitCode = parameters.Get<string>("@QntUnitCode"),
                    AccumulativeAccount = parameters.Get<string>("@Acc"),
                    GroupCode = parameters.Get<string>("@MtGroup"),
                    Description = parameters.Get<string>("@Descr"),
                    ManufacturerCode = parameters.Get<string>("@Maker"),
                    ConsumptionMethodCode = parameters.Get<string>("@ExpMethod"),
                    CurrencyCode = parameters.Get<string>("@SaleCurCode"),
                    PriceInCurrency = parameters.Get<decimal>("@SalePrice"),
                    Price = parameters.Get<decimal>("@SalePriceAMD"),
                    ExpenseAccount = parameters.Get<string>("@ExpAcc"),
                    RevenueAccount = parameters.Get<string>("@IncAcc"),
                    BarCode = parameters.Get<string>("@Barcode"),
                    WeightNetto = parameters.Get<decimal>("@Netweight"),
                    WeightBrutto = parameters.Get<decimal>("@Brweight"),
                    Volume = parameters.Get<decimal>("@SizeM3"),
                    ExploitationPeriodSign = parameters.Get<bool>("@UsefulDate"),
                    InputtingOtherSign1 = parameters.Get<bool>("@UseGroup1"),
                    CustomsCode = parameters.Get<string>("@CustomsCode"),
                    CustomsValueCurrencyCode = parameters.Get<string>("@CustomsCur"),
                    CustomsValue = parameters.Get<decimal>("@CustomsCost"),
                    CustomsTaxable = parameters.Get<bool>("@CustomsTax"),
                    Certificated = parameters.Get<bool>("@IsCertificated"),
                    IsOutputGoods = parameters.Get<bool>("@IsOutputGood"),
                    GeneralWorkshopCode = parameters.Get<string>("@WorkShop"),
                    IsClosed = parameters.Get<bool>("@Closed"),
                    Requestable = parameters.Get<bool>("@Requestable"),
                    DefaultMeasurementUnitCode = parameters.Get<string>("@DefaultQntUnitCode"),
                    InputtingNumberSign1 = parameters.Get<bool>("@UseNumberProperty1"),
                    InputtingNumberSign2 = parameters.Get<bool>("@UseNumberProperty2"),
                    InputtingOtherSign2 = parameters.Get<bool>("@UseGroup2"),
                    InputtingOtherSign3 = parameters.Get<bool>("@UseGroup3"),
                    IsContainer = parameters.Get<bool>("@IsContainer"),
                    ZeroVAT = parameters.Get<bool>("@ZeroVAT"),
                    ExpenseAccountRetail = parameters.Get<string>("@ExpAccR"),
                    RevenueAccountRetail = parameters.Get<string>("@IncAccR"),
                    IsWithSeries = parameters.Get<bool>("@IsWithSeries"),
                    OnDepositAccount = parameters.Get<string>("@MtAccOnDep"),
                    CPACode = parameters.Get<string>("@CPACode"),
                    IsExportedB2B = parameters.Get<bool>("@IsExportedB2B"),
                    DirectCostItem = parameters.Get<string>("@DirectCostItem"),
                    IndirectCostItem = parameters.Get<string>("@IndirectCostItem"),
                    DefaultMeasurementBrief = parameters.Get<string>("@DefaultQntBrief"),
                    DefaultMeasurementEBrief = parameters.Get<string>("@DefaultQntEBrief")
                };
            }
            else  holder = null;
            // Null means not found, so callers must check before using the result.
            return holder;
        }

        /// <summary>
        /// Loads a unit description by its own ISN; both codes are sent empty.
        /// </summary>
        public async Task<MtUnitDesc> LoadMtUnitDescAsync(int isn)
        {
            return await LoadMtUnitDescAsync(isn, "", "");
        }
        /// <summary>
        /// Loads a unit description by material code and unit code, using -1 as the sentinel for
        /// "no ISN".
        /// </summary>
        public async Task<MtUnitDesc> LoadMtUnitDescAsync(string mtCode, string unitCode)
        {
            return await LoadMtUnitDescAsync(-1, mtCode, unitCode);
        }
        /// <summary>
        /// Same sentinel scheme as the material worker: -1 selects lookup by material and unit
        /// code.
        /// </summary>
        private async Task<MtUnitDesc> LoadMtUnitDescAsync(int isn = -1, string mtCode = "", string unitCode = "")
        {
            var sql = "aspe_LoadMTUnitDesc";
            var parameters = new DynamicParameters();

            // Same meaning as in the material worker, written with the condition reversed: a real
            // ISN gives Mode 1.
            parameters.Add("@Mode", isn != -1 ? 1 : 2, dbType: DbType.Int32);//1 - load by ISN
            parameters.Add("@ISN", isn, dbType: DbType.Int32, direction: ParameterDirection.InputOutput);
            // The conditional operator means the folder lookup runs only in code mode, resolving
            // mtCode to its DocISN before the procedure runs; in ISN mode -1 is sent and the
            // procedure can fill in the material ISN.
            parameters.Add("@MtISN", isn != -1 ? -1 : (await DBService.FolderRepository.FolderElPropAsync("Material", mtCode)).DocISN, dbType: DbType.Int32, direction: ParameterDirection.InputOutput);
            // Unit code is sent only in code mode and is read back as output so Mode 1 can report
            // it; size 3 caps its length.
            parameters.Add("@QntUnitCode", isn != -1 ? "" : unitCode, dbType: DbType.String, direction: ParameterDirection.InputOutput, size: 3);
            //параметры выходные
            parameters.Add("@Coefficient", dbType: DbType.Decimal, direction: ParameterDirection.Output);
            parameters.Add("@SaleCurCode", dbType: DbType.String, direction: ParameterDirection.Output, size: 3);
            parameters.Add("@SalePrice", dbType: DbType.Decimal, direction: ParameterDirection.Output);
            parameters.Add("@SalePriceAMD", dbType: DbType.Decimal, direction: ParameterDirection.Output);
            parameters.Add("@IsBase", dbType: DbType.Boolean, direction: ParameterDirection.Output);
            parameters.Add("@Closed", dbType: DbType.Boolean, direction: ParameterDirection.Output);

            // Outputs become readable only after this call completes, so the success test and
            // mapping must follow it.
            await DBService.Connection.ExecuteAsync(sql, parameters, commandType: CommandType.StoredProcedure);

            // Success test per mode: by ISN, the procedure must have returned a material ISN other
            // than -1; by code, it must have returned a unit ISN other than -1.
            if (isn != -1 && parameters.Get<int>("@MtISN") != -1 || (isn == -1 && parameters.Get<int>("@ISN") != -1))
            {
                // Fields map from outputs much like in the material lookup, with @SalePriceAMD
                // becoming Price and @SalePrice becoming PriceInCurrency.
                return new MtUnitDesc
                {
                    ISN = parameters.Get<int>("@ISN"),
                    MtCode = string.IsNullOrWhiteSpace(mtCode) ? (await LoadMaterialAsync(parameters.Get<int>("@MtISN"))).Code : mtCode,
                    MeasurementUnitCode = parameters.Get<string>("@QntUnitCode"),
                    Coefficient = parameters.Get<decimal>("@Coefficient"),
                    IsClosed = parameters.Get<bool>("@Closed"),
                    Price = parameters.Get<decimal>("@SalePriceAMD"),
                    CurrencyCode = parameters.Get<string>("@SaleCurCode"),
                    PriceInCurrency = parameters.Get<decimal>("@SalePrice"),
                    IsBase = parameters.Get<bool>("@IsBase")
                };
            }
            else return null;
        }
    }
}
