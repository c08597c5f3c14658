/*
 * Holds an employee's leave balance on OnDate, counted from CalcStartDate, split into remainder,
 * accrued, additional, correction, used and available days; decimals allow fractional days.
 */
using System;

namespace QuataVik.Enterpise.Service.Model
{
    public class LeaveDays
    {
        public string EmployeeNumber { get; set; }
        public DateTime OnDate { get; set; }
        public DateTime CalcStartDate { get; set; }
        public string DaysCalcType { get; set; }
        public decimal RemainderDays { get; set; }
        public decimal AccruedDays { get; set; }
        public decimal AdditionalDays { get; set; }
        public decimal CorrectionDays { get; set; }
        public decimal UsedDays { get; set; }
        public decimal AvailableDays { get; set; }
    }
}
