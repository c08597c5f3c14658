/*
 * Holds a currency's Code, Name and ISO code.
 */
namespace QuataVik.Enterpise.Service.Model
{
    public class Currency
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string ISO { get; set; }
    }
}
