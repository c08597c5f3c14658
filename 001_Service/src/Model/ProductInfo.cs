/*
 * Holds one product line with code, name, unit, quantity, price and Descr; Sum is stored here, not
 * computed.
 */
namespace QuataVik.Enterpise.Service.Model
{
    public class ProductInfo
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; }
        public decimal Quantity { get; set; }
        public decimal Price { get; set; }
        public decimal Sum { get; set; }
        public string Descr { get; set; }
    }
}
