/*
 * Holds one employee's payroll calculation for a single month: header fields, three totals, and
 * lists of salary, accrual, deduction, payable, paid, debt and other items. StartDate and EndDate
 * are computed from CalcYear and CalcMonth, not stored. Every list starts empty, so readers can
 * iterate without null checks unless a setter assigns null.
 */
using System;
using System.Collections.Generic;

namespace QuataVik.Enterpise.Service.Model
{
    public class CalculationSheet
    {
        public int CalcYear { get; set; }
        public int CalcMonth { get; set; }
        public int EmployeeDocIsn { get; set; }
        public string EmployeeNumber { get; set; }
        public string EmployeeName { get; set; }
        public CalculationStatus Status { get; set; }
        public string Comment { get; set; }

        public DateTime StartDate
        {
            // Throws ArgumentOutOfRangeException unless CalcYear is 1 to 9999 and CalcMonth is 1
            // to 12, for example on an unfilled sheet where both are 0.
            get { return new DateTime(CalcYear, CalcMonth, 1); }
        }

        public DateTime EndDate
        {
            // Gives the last day of the month: the first of the next month minus one day, which
            // for February of a leap year is the 29th.
            get { return StartDate.AddMonths(1).AddDays(-1); }
        }

        public decimal TotalAccruals { get; set; }
        public decimal TotalDeductions { get; set; }
        public decimal TotalPayments { get; set; }

        public List<SalaryItem> SalaryItems { get; set; } = new List<SalaryItem>();
        public List<ADItem> AccrualItems { get; set; } = new List<ADItem>();
        public List<ADItem> DeductionItems { get; set; } = new List<ADItem>();
        public List<PayableItem> PayableItems { get; set; } = new List<PayableItem>();
        public List<PaidItem> PaidItems { get; set; } = new List<PaidItem>();
        public List<DebtItem> DebtItems { get; set; } = new List<DebtItem>();
        public List<OtherCalcItem> OtherCalcItems { get; set; } = new List<OtherCalcItem>();

        public class SalaryItem
        {
            public string Code { get; set; }
            public string Name { get; set; }
            public int MaxDays { get; set; }
            public float MaxHours { get; set; }
            public decimal Amount { get; set; }
        }

        /// <summary>
        /// One accrual or deduction line, with IsAccrual telling which, so the same type fills both
        /// AccrualItems and DeductionItems.
        /// </summary>
        public class ADItem
        {
            public string Code { get; set; }
            public string Name { get; set; }
            public bool IsAccrual { get; set; }
            public decimal Sum { get; set; }
            public bool IsMainOrder { get; set; }
            public bool IsOnlyForTaxes { get; set; }
            public bool ExcludeFromTotals { get; set; }
            public int WorkedDays { get; set; }
            public int WorkedHours { get; set; }
            public DateTime? StartDate { get; set; }
            public DateTime? EndDate { get; set; }
            public bool OtherTaxYearMonth { get; set; }
            /// <summary>
            /// Tax amounts keyed by string; the dictionary starts empty, like the sheet's lists.
            /// </summary>
            public Dictionary<string, decimal> Taxes { get; set; } = new Dictionary<string, decimal>();
        }

        public class PayableItem
        {
            public string Code { get; set; }
            public string Name { get; set; }
            public decimal Sum { get; set; }
        }

        public class PaidItem
        {
            public string Code { get; set; }
            public string Name { get; set; }
            public decimal Sum { get; set; }
            public DateTime? Date { get; set; }
        }

        public class DebtItem
        {
            public string Code { get; set; }
            public string Name { get; set; }
            public decimal Sum { get; set; }
        }

        public class OtherCalcItem
        {
            public string Code { get; set; }
            public string Name { get; set; }
            public decimal Sum { get; set; }
            public DateTime? Date { get; set; }
        }
    }
}
