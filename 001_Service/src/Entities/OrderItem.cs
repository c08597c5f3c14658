/*
 * Holds one order row: RowId and OrderISN place it, MTISN names its item, and it carries price,
 * unit, three group codes, two number properties, two optional dates, a responsible person and an
 * Own flag.
 */
using System;

namespace QuataVik.Enterpise.Service.Entities
{
    public class OrderItem
    {
        public int RowId { get; set; }
        public int OrderISN { get; set; }
        public int MTISN { get; set; }
        public decimal Price { get; set; }
        public string MeasurementUnit { get; set; }
        public string Group1 { get; set; }
        public string Group2 { get; set; }
        public string Group3 { get; set; }
        public decimal NumberProperty1 { get; set; }
        public decimal NumberProperty2 { get; set; }
        public DateTime? LifeDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string ResponsiblePerson { get; set; }
        public bool Own { get; set; }
    }
}
