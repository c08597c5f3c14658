/*
 * Abstract base for the document classes, holding shared fields such as ISN, Name, State,
 * NextTrans, TS, Body and creation data, plus a DBService slot that derived classes fill.
 */
using System;

namespace QuataVik.Enterpise.Service.Documents
{
    public abstract class Doc
    {
        protected SQLServerDBService DBService { get; set; }
        public int ISN { get; set; }
        public string Name { get; set; }
        public int State { get; set; }
        public int NextTrans { get; set; }
        public byte[] TS { get; set; }
        public string Body { get; set; }
        public DateTime CreationDate { get; set; }
        public int CreatorSUID { get; set; }
        protected Doc() { }
    }
}
