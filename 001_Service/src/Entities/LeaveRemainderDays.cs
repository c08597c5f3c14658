/*
 * A fixed leave remainder; LeaveManager can restart counting from its StartDate and DaysCalcType.
 */
using System;

namespace QuataVik.Enterpise.Service.Entities
{
    public class LeaveRemainderDays
    {
        public DateTime StartDate { get; set; }
        public string DaysCalcType { get; set; }
        public decimal RemainderDays { get; set; }
    }
}
