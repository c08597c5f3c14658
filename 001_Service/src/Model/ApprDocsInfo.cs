/*
 * Holds one document sent for approval: sender, send date and comment, the document's type code
 * and name, number, date and sum, its approval status, and the TS bytes.
 */
using System;

namespace QuataVik.Enterpise.Service.Model
{
    public class ApprDocsInfo
    {
        public int ISN { get; set; }
        public string Sender { get; set; }
        public string DocumentType { get; set; }
        public string DocumentTypeName { get; set; }
        public DateTime ApprovalSendDate { get; set; }
        public DateTime DocumentDate { get; set; }
        public string DocumentNumber { get; set; }
        public string ApprovalSendComment { get; set; }
        public decimal Sum { get; set; }
        public string ApprovalStatus { get; set; }
        public byte[] TS { get; set; }
    }
}
