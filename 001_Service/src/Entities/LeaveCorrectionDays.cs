/*
 * One correction of leave days; LeaveManager sums CorrectionDays over its calculation period.
 */
using System;

namespace QuataVik.Enterpise.Service.Entities
{
    public class LeaveCorrectionDays
    {
        public DateTime StartDate { get; set; }
        public string DaysCalcType { get; set; }
        public decimal CorrectionDays { get; set; }
    }
}
