/*
 * Holds payable and paid amounts, with the prepayment part of each kept separately.
 */
namespace QuataVik.Enterpise.Service.Model
{
    public class PayableAndPaidAmount
    {
        public decimal PayableAmount { get; set; }
        public decimal PayablePrepaymentAmount { get; set; }
        public decimal PaidAmount { get; set; }
        public decimal PaidPrepaymentAmount { get; set; }
    }
}
