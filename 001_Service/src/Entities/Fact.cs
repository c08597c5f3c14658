/*
 * Holds one fact row as plain settable properties: date and type, object and base numbers, Sum
 * plus CurSum with its currency Cur, operation code, debit and credit account numbers, SUID,
 * transaction number, branch and department.
 */
using System;

namespace QuataVik.Enterpise.Service.Entities
{
    public class Fact
    {
        public DateTime OpDate { get; set; }
        public string Type { get; set; }
        public int ObjectISN { get; set; }
        public decimal Sum { get; set; }
        public string Cur { get; set; }
        public decimal CurSum { get; set; }
        public string Op { get; set; }
        public int BaseISN { get; set; }
        public string DbCr { get; set; }
        public int AccDbIsn { get; set; }
        public int AccCrIsn { get; set; }
        public string Spec { get; set; }
        public short SUID { get; set; }
        public int Trans { get; set; }
        public string Branch { get; set; }
        public string Department { get; set; }
    }
}
