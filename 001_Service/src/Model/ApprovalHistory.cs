/*
 * Holds one recorded approval step of a document: date, the acting user's id and name, CompName,
 * document type, action and comment.
 */
using System;

namespace QuataVik.Enterpise.Service.Model
{
    public class ApprovalHistory
    {
        public int ISN { get; set; }
        public DateTime Date { get; set; }
        public short UserId { get; set; }
        public string CompName { get; set; }
        public string Comment { get; set; }
        public string DocType { get; set; }
        public string UserName { get; set; }
        public string Action { get; set; }
    }
}
