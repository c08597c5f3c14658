/*
 * Holds one material card as plain settable properties with no logic: codes and names, measurement
 * units, accumulation, expense and revenue accounts, prices, weights and volume, customs data and
 * a set of yes-or-no switches.
 */
namespace QuataVik.Enterpise.Service.Entities
{
    public class Material
    {
        public int ISN { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string NameInEnglish { get; set; }
        public string MeasurementUnitCode { get; set; }
        public string AccumulativeAccount { get; set; }
        public string GroupCode { get; set; }
        public string Description { get; set; }
        public string ManufacturerCode { get; set; }
        public string ConsumptionMethodCode { get; set; }
        public string CurrencyCode { get; set; }
        /// <summary>
        /// PriceInCurrency pairs with CurrencyCode, while Price sits beside it with no currency
        /// field of its own.
        /// </summary>
        public decimal PriceInCurrency { get; set; }
        public decimal Price { get; set; }
        public string ExpenseAccount { get; set; }
        public string RevenueAccount { get; set; }
        public string BarCode { get; set; }
        public decimal WeightNetto { get; set; }
        public decimal WeightBrutto { get; set; }
        public decimal Volume { get; set; }
        /// <summary>
        /// The sign flags come in numbered groups, two number signs and three other signs, each a
        /// plain bool.
        /// </summary>
        public bool ExploitationPeriodSign { get; set; }
        public bool InputtingOtherSign1 { get; set; }
        public string CustomsCode { get; set; }
        public string CustomsValueCurrencyCode { get; set; }
        /// <summary>
        /// CustomsValue pairs with CustomsValueCurrencyCode, so the customs amount can be in a
        /// currency other than the one used for prices.
        /// </summary>
        public decimal CustomsValue { get; set; }
        public bool CustomsTaxable { get; set; }
        public bool Certificated { get; set; }
        public bool IsOutputGoods { get; set; }
        public string GeneralWorkshopCode { get; set; }
        public bool IsClosed { get; set; }
        public bool Requestable { get; set; }
        /// <summary>
        /// Kept apart from MeasurementUnitCode; its brief texts are the last two properties.
        /// </summary>
        public string DefaultMeasurementUnitCode { get; set; }
        public bool InputtingNumberSign1 { get; set; }
        public bool InputtingNumberSign2 { get; set; }
        public bool InputtingOtherSign2 { get; set; }
        public bool InputtingOtherSign3 { get; set; }
        public bool IsContainer { get; set; }
        public bool ZeroVAT { get; set; }
        /// <summary>
        /// The retail accounts run parallel to ExpenseAccount and RevenueAccount above.
        /// </summary>
        public string ExpenseAccountRetail { get; set; }
        public string RevenueAccountRetail { get; set; }
        public bool IsWithSeries { get; set; }
        public string OnDepositAccount { get; set; }
        public string CPACode { get; set; }
        public bool IsExportedB2B { get; set; }
        public string DirectCostItem { get; set; }
        public string IndirectCostItem { get; set; }
        public string DefaultMeasurementBrief { get; set; }
        public string DefaultMeasurementEBrief { get; set; }
    }
}
