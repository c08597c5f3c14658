/*
 * Describes one leave type; LeaveManager takes the annual days and day calculation type of the
 * first regular one.
 */
namespace QuataVik.Enterpise.Service.Entities
{
    public class LeaveType
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string EnglishName { get; set; }
        public bool RegularLeave { get; set; }
        public string Scheme { get; set; }
        public int AnnualLeaveDays { get; set; }
        public string DaysCalcType { get; set; }
    }
}
