/*
 * LeaveManager counts used days as RegularDays minus RecalledDays plus FinalCalcDays.
 */
namespace QuataVik.Enterpise.Service.Entities
{
    public class UsedLeaveDays
    {
        public decimal RegularDays { get; set; }
        public decimal RecalledDays { get; set; }
        public decimal FinalCalcDays { get; set; }
    }
}
