/*
 * Carries a document's date, number, sum, comment, sender SUID and type as plain settable
 * properties.
 */
using System;

namespace QuataVik.Enterpise.Service.Entities
{
    public class ApprovalDocumentInfo
    {
        public DateTime Date { get; set; }
        public string Number { get; set; }
        public decimal Sum { get; set; }
        public string Comment { get; set; }
        public short SenderSUID { get; set; }
        public string DocType { get; set; }
    }
}
