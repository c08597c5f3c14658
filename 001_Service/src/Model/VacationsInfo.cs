/*
 * Holds one vacation of an employee: start and end dates, an unpaid-leave flag, a comment and the
 * approval status.
 */
using System;

namespace QuataVik.Enterpise.Service.Model
{
    public class VacationsInfo
    {
        public int ISN { get; set; }
        public string EmployeeNumber { get; set; }
        public string EmployeeName { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public bool UnpaidLeave { get; set; }
        public string Comment { get; set; }
        public string ApprStatus { get; set; }
    }
}
