/*
 * Holds the header of a PurchReq: division, budget and budget item, requester code and name,
 * currency, optional due date, priority, approval status and comment.
 */
using System;

namespace QuataVik.Enterpise.Service.Model
{
    public class PurchReqInfo
    {
        public string Division { get; set; }
        public string Budget { get; set; }
        public string BudgetItem { get; set; }
        public string Requester { get; set; }
        public string RequesterName { get; set; }
        public string Currency { get; set; }
        public DateTime? DueDate { get; set; }
        public string Priority { get; set; }
        public string ApprovalStatus { get; set; }
        public string Comment { get; set; }
    }
}
