/*
 * Describes one measurement unit for an MtCode: a Coefficient, a price with its currency price,
 * and IsClosed and IsBase flags.
 */
namespace QuataVik.Enterpise.Service.Entities
{
    public class MtUnitDesc
    {
        public int ISN { get; set; }
        public string MtCode { get; set; }
        public string MeasurementUnitCode { get; set; }
        public decimal Coefficient { get; set; }
        public bool IsClosed { get; set; }
        public decimal Price { get; set; }
        public string CurrencyCode { get; set; }
        public decimal PriceInCurrency { get; set; }
        public bool IsBase { get; set; }
    }
}
