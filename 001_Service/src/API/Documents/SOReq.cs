/*
 * Plain data for a purchase request: header fields, completion flags IsCmplMT and IsCmplS, totals,
 * and material and service lists, with no behavior of its own.
 */
using System;
using System.Collections.Generic;

namespace QuataVik.Enterpise.Service.Documents
{

    public class PurchaseRequest : Doc
    {        
        public string Filial { get; set; }
        public string Division { get; set; }
        public DateTime Date { get; set; }
        public string DocNum { get; set; }
        public string Cur { get; set; }
        public string Budget { get; set; }
        public string BItem { get; set; }
        public string ExpCenter { get; set; }
        public string ReqPers { get; set; }
        /// <summary>
        /// Nullable here, unlike the row due dates.
        /// </summary>
        public DateTime? DueDate { get; set; }
        public string Priority { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// PurchaseOrder sets these flags to "0" in the stored body when the base order's material
        /// or service part is not completed.
        /// </summary>
        public bool IsCmplMT { get; set; }
        public bool IsCmplS { get; set; }
        public string ApprStatus { get; set; }
        /// <summary>
        /// Their sum is the total shown in PurchaseOrder's approval mail.
        /// </summary>
        public decimal MTSumAll { get; set; }
        public decimal SrvSumAll { get; set; }
        public List<Material> MTList { get; set; }
        public List<Service> SrvList { get; set; }


        /// <summary>
        /// These row types carry fewer fields than PurchaseOrder's rows of the same names.
        /// </summary>
        public class Material
        {
            public string Code { get; set; }
            public string Name { get; set; }
            public string Measure { get; set; }
            public decimal Quantity { get; set; }
            public decimal Price { get; set; }
            public decimal Sum { get; set; }
            public string Descr { get; set; }
            public DateTime DueDate { get; set; }
        }

        public class Service
        {
            public string Code { get; set; }
            public string Name { get; set; }
            public string Measure { get; set; }
            public decimal Quantity { get; set; }
            public decimal Price { get; set; }
            public decimal Sum { get; set; }
            public DateTime DueDate { get; set; }
        }
    }
}
