/*
 * Plain data for an internal request document: header fields such as filial, division, dates,
 * budget, requester and priority, plus a list of Order rows. It adds no behavior to Doc.
 */
using System;
using System.Collections.Generic;

namespace QuataVik.Enterpise.Service.Documents
{
    public class InternalRequest : Doc
    {
        public string Filial { get; set; }
        public string Division { get; set; }
        public DateTime Date { get; set; }
        public string DocNum { get; set; }
        public string Budget { get; set; }
        public string BItem { get; set; }
        public string Requester { get; set; }
        public string ReqPers { get; set; }
        public string DayToDue { get; set; }
        public DateTime DueDate { get; set; }
        public string Priority { get; set; }
        public string Comment { get; set; }
        public string ApprStatus { get; set; }
        public string Cur { get; set; }
        public List<Order> OrderList { get; set; }


        /// <summary>
        /// One requested line with code, name, measure, quantity, cost, sum and description; no
        /// rule linking Sum to Quantity and Cost is kept here.
        /// </summary>
        public class Order
        {
            public string Code { get; set; }
            public string Name { get; set; }
            public string Measure { get; set; }
            public decimal Quantity { get; set; }
            public decimal Cost { get; set; }
            public decimal Sum { get; set; }
            public string Descr { get; set; }
        }
    }
}
