/*
 * Holds the leave days of one period and scales full-year figures down to that period's length.
 */
using System;

namespace QuataVik.Enterpise.Service.Entities
{
    public class LeaveAvailableDays
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public decimal AvailableDays { get; set; }
        public decimal AdditionalDays { get; set; }
        public string DaysCalcType { get; set; }
        public decimal AnnualDays { get; set; }
        public decimal AnnualAdditionalDays { get; set; }

        /// <summary>
        /// Пересчитывает дни неполного года пропорционально его длине
        /// </summary>
        public void CorrectAvailableAndAdditionalDaysForPeriod()
        {
            // The year runs from StartDate to the same date a year on, 365 or 366 days, and the
            // period counts both ends: with AnnualDays 20, a 100-day period and a 365-day year,
            // AvailableDays is 20 × 100 / 365 = 5.479, rounded to 5.48 with midpoint-to-even
            // rounding.
            decimal yearDays = (decimal)(StartDate.AddYears(1) - StartDate).TotalDays;
            decimal periodDays = (decimal)(EndDate - StartDate).TotalDays + 1;
            AvailableDays = Math.Round(AnnualDays * periodDays / yearDays, 2);
            AdditionalDays = Math.Round(AnnualAdditionalDays * periodDays / yearDays, 2);
        }
    }
}
