/*
 * Holds one accrual or deduction order of an employee as plain settable properties with no logic
 * of its own: kind flags, tariff limits, amount and percent, validity dates, and time sheet and
 * work schedule codes.
 */
using System;

namespace QuataVik.Enterpise.Service.Entities
{
    public class AccrDedOrder
    {
        public int DocIsn { get; set; }
        public bool Accrual { get; set; }
        public bool Deduction { get; set; }
        public bool SpecialAccrDed { get; set; }
        public string EmplyeeNumber { get; set; }
        public string EmployeeDepartment { get; set; }
        public string OrderNumber { get; set; }
        public string AccrDedCode { get; set; }
        public string AccrDedName { get; set; }
        public bool ByTariff { get; set; }
        public bool TariffCalculationByDays { get; set; }
        /// <summary>
        /// The hour limit is a float, while the day limit below is a whole number.
        /// </summary>
        public float MaxHoursForTariff { get; set; }
        public int MaxDaysForTariff { get; set; }
        public bool MainOrder { get; set; }
        public decimal Sum { get; set; }
        public float Percent { get; set; }
        public DateTime StartDate { get; set; }
        /// <summary>
        /// Nullable, unlike StartDate, which always carries a value.
        /// </summary>
        public DateTime? EndDate { get; set; }
        public string TimeSheetCode { get; set; }
        public string WorkScheduleCode { get; set; }
        public bool OncePerMonth { get; set; }
        public bool WithoutPeriod { get; set; }
        public string OrderDepartment { get; set; }
        public string OrderGroup1 { get; set; }
        public string OrderGroup2 { get; set; }
    }
}
