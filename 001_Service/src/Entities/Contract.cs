/*
 * Holds one contract record as plain settable properties: identity, state and change data,
 * partner, dates, currency and amounts, grouping codes and settlement accounts; it has no logic of
 * its own.
 */
using System;

namespace QuataVik.Enterpise.Service.Entities
{
    public class Contract
    {
        public int ISN { get; set; }
        public string State { get; set; }
        /// <summary>
        /// TS is kept as a raw byte array and NextTrans as an int, the same pair that DocInfo
        /// carries.
        /// </summary>
        public byte[] TS { get; set; }
        public int NextTrans { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string IntCode { get; set; }
        public string EName { get; set; }
        public string Partner { get; set; }
        public string VATType { get; set; }
        public DateTime StartDate { get; set; }
        /// <summary>
        /// EndDate, ValDate and ClosedDate are nullable, while StartDate always has a value; Closed
        /// is a flag separate from ClosedDate.
        /// </summary>
        public DateTime? EndDate { get; set; }
        public string ContrType { get; set; }
        public string Group { get; set; }
        public string Cur { get; set; }
        public string Project { get; set; }
        public string OtherGroup { get; set; }
        public decimal Sum { get; set; }
        public decimal DebtLimit { get; set; }
        public int PmtDayLimit { get; set; }
        public string Resp { get; set; }
        public string SignDep { get; set; }
        public string Location { get; set; }
        public int ReminderDay { get; set; }
        public bool Closed { get; set; }
        public string Branch { get; set; }
        public string Depart { get; set; }
        public DateTime? ValDate { get; set; }
        public DateTime? ClosedDate { get; set; }
        public string PartnerSettlAcc { get; set; }
        public string OurSettlAcc { get; set; }
        public bool ExpAccrl { get; set; }
    }
}
